/*
 * Sign-in failure carrying an AuthFailureReason; the second constructor reuses the inner
 * exception's message and keeps that exception as InnerException.
 */
namespace TelviRia.Exceptions;

public class AuthException : Exception
{
    public AuthFailureReason Reason { get; }

    public AuthException(string message, AuthFailureReason reason) : base(message)
    {
        Reason = reason;
    }

    public AuthException(AuthFailureReason reason, Exception innerException)
        : base(innerException.Message, innerException)
    {
        Reason = reason;
    }
}
