namespace TelviRia.Services.EmailService;

public interface IEmailService
{
    /// <summary>Opens the mail composer; false when e-mail is not supported here or composing fails.</summary>
    Task<bool> SendEmailAsync(string subject, string body, List<string> recipients, List<EmailAttachment> attachments);
}
