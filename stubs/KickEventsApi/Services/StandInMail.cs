// Stand-in for the missing Kick_Events backend API: e-mail and push are written to the log, not sent.
namespace KickEventsApi.Services;

public class StandInMail
{
    private readonly ILogger<StandInMail> logger;

    public StandInMail(ILogger<StandInMail> logger)
    {
        this.logger = logger;
    }

    public void SendEmail(string to, string subject, string body) =>
        logger.LogInformation("E-mail to {To}: {Subject}\n{Body}", to, subject, body);

    public void SendPush(string endpoint, string message, string url) =>
        logger.LogInformation("Push to {Endpoint}: {Message} ({Url})", endpoint, message, url);
}
