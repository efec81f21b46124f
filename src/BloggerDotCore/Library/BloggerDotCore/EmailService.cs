/*
 * Sends mail over SMTP using the settings' SmtpSetup, turns mail-type names into MailStatus
 * values, mails account-confirmation links, and looks up the server's public IP. EmailService
 * reads the settings at each send, so changes written through Configuration.Add apply to the next
 * mail. The two static helpers block on async calls with Result and Wait, and turn any failure
 * into a return value instead of an exception.
 */
using LordetixTechnologies.BloggerDotCore.Interface;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Threading.Tasks;

namespace LordetixTechnologies.BloggerDotCore
{
    public interface IEmailService
    {
        Task SendAsync(Email email);
    }

    /// <summary>
    /// Sends mail through the SmtpSetup of the settings; its user name is the sender.
    /// </summary>
    public class EmailService : IEmailService
    {
        private readonly IConfiguration Configuration;

        public EmailService(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public async Task SendAsync(Email email)
        {
            var setup = Configuration.Settings.SmtpSetup;
            using (var client = new SmtpClient(setup.Host, setup.Port))
            using (var message = new MailMessage(new MailAddress(setup.UserName), new MailAddress(email.To, email.ToName)))
            {
                client.EnableSsl = setup.IsSSL;
                // Credentials are set only when a password is configured; otherwise none are given
                // to the server.
                if (!string.IsNullOrEmpty(setup.Password))
                {
                    client.Credentials = new NetworkCredential(setup.UserName, setup.Password);
                }
                message.Subject = email.Subject;
                message.Body = email.Body;
                message.IsBodyHtml = email.IsBodyHtml;
                // Eight-bit transfer encoding sends the body without base64 or quoted-printable
                // wrapping.
                message.BodyTransferEncoding = System.Net.Mime.TransferEncoding.EightBit;
                await client.SendMailAsync(message);
            }
        }

        public static MailStatus GetMailStatus(string mailType)
        {
            // Ignores case, so "sent" gives MailStatus.Sent; a name that is not a MailStatus
            // throws.
            return Enum.Parse<MailStatus>(mailType, true);
        }
    }

    public static class EmailConfirmation
    {
        /// <summary>
        /// Mails the link that confirms the address; returns "" on success, else the error.
        /// </summary>
        public static string SendConfiramtion(string email, string firstName, string lastName, IAccountService accountService, string siteUrl, IConfiguration configuration)
        {
            try
            {
                // Result blocks until the token is ready. GetBaseException in the catch unwraps
                // the AggregateException that Result and Wait raise, so the returned text is the
                // inner error.
                var token = accountService.GetEmailToken(email).Result;
                // The address is escaped as a path segment, so "@" becomes %40 in the link; the
                // token is used as given.
                var link = $"{siteUrl}/account/confirm/{Uri.EscapeDataString(email)}/{token}";
                var message = new Email
                {
                    To = email,
                    ToName = firstName + " " + lastName,
                    Subject = "Confirm your email",
                    Body = $"<p>Dear {firstName} {lastName}, please confirm your email.</p><a href='{link}'>{link}</a>",
                    IsBodyHtml = true
                };
                new EmailService(configuration).SendAsync(message).Wait();
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.GetBaseException().Message;
            }
        }
    }

    public static class PublicIPAddress
    {
        /// <summary>
        /// The public address as the IP service named in appsettings.json answers it; null when
        /// it cannot be had.
        /// </summary>
        public static string GetIP()
        {
            try
            {
                // Reads appsettings.json from the process's current directory, not the content
                // root that Configuration uses.
                var jsonFilePath = Path.Combine(Environment.CurrentDirectory, "appsettings.json");
                // Binds the file to Settings and takes PublicIPAddressService; a missing value
                // makes ToString throw, and the catch turns that into null.
                var service = Configuration.Get<Settings>(nameof(Settings.PublicIPAddressService), jsonFilePath).Result.ToString();
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    var ip = client.GetStringAsync(service).Result.Trim();
                    // The reply is kept only if it parses as an IP address; any other text gives
                    // null.
                    return IPAddress.TryParse(ip, out _) ? ip : null;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
