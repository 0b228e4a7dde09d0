/*
 * Kinds of sign-in failure that AuthException carries in its Reason property.
 */
namespace TelviRia.Exceptions;

public enum AuthFailureReason
{
    UserCancelled,
    SessionInvalid,
    Transient,
    InteractionRequired,
    InvalidCredentials
}
