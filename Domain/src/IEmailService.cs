/*
 * Sends an HTML email and returns bool; replyTo and emailFrom default to empty.
 */
namespace Domain;

public interface IEmailService
{
    bool Send(string emailTo ,
        string subject ,
        string bodyHtml ,
        string replyTo = "" ,
        string emailFrom = "");
}
