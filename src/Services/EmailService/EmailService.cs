/*
 * Opens the device mail composer with the message and reports whether that worked. It returns
 * false when composing is not supported or ComposeAsync throws, and a null attachment list is
 * replaced by an empty one.
 */
namespace TelviRia.Services.EmailService;

public class EmailService : IEmailService
{
    public async Task<bool> SendEmailAsync(string subject, string body, List<string> recipients,
        List<EmailAttachment> attachments)
    {
        if (!Email.Default.IsComposeSupported)
            return false;

        var message = new EmailMessage
        {
            Subject = subject,
            Body = body,
            To = recipients,
            Attachments = attachments ?? []
        };

        try
        {
            await Email.Default.ComposeAsync(message);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
