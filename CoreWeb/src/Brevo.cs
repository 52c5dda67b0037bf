/*
 * Sends one HTML email over SMTP with SSL, reading the sender, login, key, server and port from
 * the Email configuration section on every call. A failed send is logged as a warning when a
 * logger was given and is reported as false.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Mail;
using Domain;

namespace Core.Web;

public class Brevo : IEmailService
{
    private IConfiguration Config { get; set; }
    private readonly ILogger<Brevo>? _log;
    public Brevo(IConfiguration config, ILogger<Brevo>? log = null)
    {
        Config = config;
        _log = log;
    }
    public bool Send(string emailTo, string subject, string bodyHtml, string replyTo = "", string emailFrom = "")
    {
        // A blank sender falls back to the configured Email:from address.
        if (String.IsNullOrWhiteSpace(emailFrom))
            emailFrom = Config.GetValue("Email:from", String.Empty)!;
        var smtpLogin = Config.GetValue("Email:smtpCred", String.Empty);
        var smtpKey = Config.GetValue("Email:smtpApiKey", String.Empty);
        var smtpServer = Config.GetValue("Email:smtpAddress", String.Empty);
        // Port 587 is used when none is configured.
        var smtpPort = Config.GetValue("Email:smtpPort", 587);
        using var message = new MailMessage(emailFrom!, emailTo, subject, bodyHtml)
        {
            IsBodyHtml = true
        };
        // The reply-to address is added only when it is not blank.
        if (!String.IsNullOrWhiteSpace(replyTo))
            message.ReplyToList.Add(replyTo);
        using var smtpClient = new SmtpClient(smtpServer, smtpPort)
        {
            EnableSsl = true,
            UseDefaultCredentials = false,
            Credentials = new NetworkCredential(smtpLogin, smtpKey),
        };
        // Only the send itself is inside the try, so only its exceptions are turned into the false
        // result.
        try
        {
            smtpClient.Send(message);
        }
        catch (Exception ex)
        {
            _log?.LogWarning(ex, "Sending mail through {SmtpAddress} failed.", smtpServer);
            return false;
        }
        return true;
    }
}
