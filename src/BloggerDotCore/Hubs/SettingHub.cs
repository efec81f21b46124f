/*
 * Lets Admin-role users change site settings and manage accounts over SignalR, replying only to
 * the calling connection. The configuration methods write one or more keys through the awaited
 * Configuration.Add extension, using section:key names such as SmtpSetup:Port. Each reports a bool
 * that is true only when every write finished without throwing. Register, Remove and Get go
 * through the injected IAccountService. Register and ResendEmailCode send confirmation mail via
 * EmailConfirmation, passing the address taken from the current request.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Interface;
using BloggerDotCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LordetixTechnologies.Extension;

namespace BloggerDotCore.Hubs
{

    /// <summary>
    /// This hub is gated by role membership, whereas PostHub uses a named policy. The attribute
    /// covers every method here.
    /// </summary>
    [Authorize(Roles = "Admin")]
    public class SettingHub : Hub<ISettingHub>
    {
        private readonly IConfiguration Configuration;
        private readonly IAccountService AccountService;
        private string SiteUrl => Context.GetHttpContext().Request.Scheme + "://" + Context.GetHttpContext().Request.Host.ToUriComponent();

        public SettingHub(IConfiguration configuration, IAccountService accountService)
        {
            Configuration = configuration;
            AccountService = accountService;
        }



        #region configuration
        /// <summary>
        /// Stores the value under Title. Every exception is swallowed and only surfaces as
        /// TitleAdded(false), and the other single-key setters below follow the same shape.
        /// </summary>
        public async Task AddTitle(string value)
        {
            bool isAdded = false;
          
            try
            {

                await Configuration.Add("Title", value);
                isAdded = true;
            }
            catch {
                isAdded = false;
            
            }
            await Clients.Caller.TitleAdded(isAdded);
        }
      
        /// <summary>
        /// Stores the raw value under Keywords; no splitting or trimming happens here.
        /// </summary>
        public async Task AddKeyword(string  value)
        {
            bool isAdded = false;
            
            try
            {

                await Configuration.Add("Keywords", value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            await Clients.Caller.KeywordAdded(isAdded);
        }
      
        /// <summary>
        /// Stores the raw value under Description and reports through DescriptionAdded.
        /// </summary>
        public async Task AddDescription(string value)
        {
            bool isAdded = false;
            
            try
            {

                await Configuration.Add("Description", value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            await Clients.Caller.DescriptionAdded(isAdded);
        }
     
        /// <summary>
        /// The value is parsed to int before it is stored. "25" is saved as 25, while "abc" or a
        /// number outside the Int32 range throws inside the try and is reported as false.
        /// </summary>
        public async Task AddMaxPost(string value)
        {
            bool isAdded = false;
           
            try
            {

                await Configuration.Add("MaxCount", int.Parse(value));
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            await Clients.Caller.MaxPostAdded(isAdded);
        }
   
        /// <summary>
        /// Clients must invoke this as EnableFabook, because HubMethodName replaces the C# name
        /// when SignalR dispatches the call.
        /// </summary>
        [HubMethodName("EnableFabook")]
        public async Task EnableFacebook(bool value)
        {
            bool isAdded = false;
            
            try
            {

                await Configuration.Add("Enable_Facebook_Page", value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            // Every on/off method reports through the same Enabled callback, so the reply alone
            // does not tell which setting changed.
            await Clients.Caller.Enabled(isAdded);
        }
      
        public async Task EnableWaterMark(bool value)
        {
            bool isAdded = false;
            
            try
            {

                await Configuration.Add("WaterMarkEnable", value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            await Clients.Caller.Enabled(isAdded);
        }
        public async Task EnableCache(bool value)
        {
            bool isAdded = false;

            try
            {

                await Configuration.Add("EnableCache", value);
                isAdded = true;
            }
            catch
            {
                isAdded = false;

            }
            await Clients.Caller.Enabled(isAdded);
        }
        /// <summary>
        /// Exposed to clients under the name IPVerification, not EnableIpVerification.
        /// </summary>
        [HubMethodName("IPVerification")]
        public async Task EnableIpVerification(bool value)
        {
            bool isAdded = false;

            try
            {

                await Configuration.Add("EnableIpVerification", value);
                isAdded = true;
            }
            catch
            {
                isAdded = false;

            }
            await Clients.Caller.Enabled(isAdded);
        }
        public async Task AllowAnonymous(bool value)
        {
            bool isAdded = false;

            try
            {

                await Configuration.Add("AllowAnonymous", value);
                isAdded = true;
            }
            catch
            {
                isAdded = false;

            }
            await Clients.Caller.Enabled(isAdded);
        }



        /// <summary>
        /// Writes the flag into the ImapSetup section; IsSmtpSSL does the same for SmtpSetup.
        /// </summary>
        public async Task IsImapSSL(bool value)
        {
            bool isAdded = false;
           
            try
            {

                await Configuration.Add("ImapSetup:IsSSL", value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            await Clients.Caller.Enabled(isAdded);
        }
       
        public async Task IsSmtpSSL(bool value)
        {
            bool isAdded = false;
            
            try
            {

                await Configuration.Add("SmtpSetup:IsSSL",value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            await Clients.Caller.Enabled(isAdded);
        }
        /// <summary>
        /// Turning the option off first overwrites the SMTP and IMAP sections with fixed hosts,
        /// ports 587 and 143, and SSL on. Turning it on writes only the flag and leaves the
        /// existing mail settings untouched.
        /// </summary>
        public async Task EnableFreeMail(bool value)
        {
            bool isAdded = false;
            // Settings is read before any write, and it is what EnabledChange sends back alongside
            // the success flag.
            Settings settings = Configuration.Settings;
            try
            {
                // The writes run in order. If one throws, the later writes and the flag are
                // skipped, the earlier ones stay written, and isAdded stays false.
                if (!value)
                {
                    await Configuration.Add("SmtpSetup:Port", 587);
                    await Configuration.Add("SmtpSetup:Host", "smtp.office365.com");
                    await Configuration.Add("SmtpSetup:IsSSL", true);
                    await Configuration.Add("ImapSetup:Port", 143);
                    await Configuration.Add("ImapSetup:Host", "outlook.office365.com");
                    await Configuration.Add("ImapSetup:IsSSL", true);
                }
               
                await Configuration.Add("Enable_Free_Mail_Setup", value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
           
            await Clients.Caller.EnabledChange(isAdded, settings);
        }
        
        /// <summary>
        /// One user name is written to both the SMTP and IMAP sections. If the second write fails,
        /// the first remains and false is reported.
        /// </summary>
        public async Task AddUsername(string value)

        {
            bool isAdded = false;
           
            try
            {

                await Configuration.Add("SmtpSetup:UserName", value);
                await Configuration.Add("ImapSetup:UserName", value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            await Clients.Caller.UsernameAdded(isAdded);
        }
      
        /// <summary>
        /// This and the three role setters that follow store a single role value, and all of them
        /// reply through TableRoleChange.
        /// </summary>
        public async Task ModifyTableRole(string value)

        {
            bool isAdded = false;
          
            try
            {

                await Configuration.Add("ModifyTableRole", value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            await Clients.Caller.TableRoleChange(isAdded);
        }
     
        public async Task ViewTableRole(string value)

        {
            bool isAdded = false;
          
            try
            {

                await Configuration.Add("ViewTableRole", value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            await Clients.Caller.TableRoleChange(isAdded);
        }
      
        public async Task CustomPageRole(string value)

        {
            bool isAdded = false;
           
            try
            {

                await Configuration.Add("CustomPageRole", value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            await Clients.Caller.TableRoleChange(isAdded);
        }
       
        public async Task DordPageRole(string value)

        {
            bool isAdded = false;
           
            try
            {

                await Configuration.Add("DordPageRole", value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            await Clients.Caller.TableRoleChange(isAdded);
        }
      
        /// <summary>
        /// One password is written to both mail sections. A failure on the second write leaves the
        /// first in place and reports false.
        /// </summary>
        public async Task AddPassword(string value)
        {
            bool isAdded = false;
            
            try
            {

                await Configuration.Add("SmtpSetup:Password", value);
                await Configuration.Add("ImapSetup:Password", value);
                isAdded = true;
            }
            catch {
                isAdded= false;

            }
            await Clients.Caller.PasswordAdded(isAdded);
        }
        
        /// <summary>
        /// Unlike AddMaxPost, the port is stored as the raw string without parsing, so no numeric
        /// check happens here. AddImapPort behaves the same way.
        /// </summary>
        public async Task AddSmtpPort(string value)

        {
            bool isAdded = false;
          
            try
            {
                await Configuration.Add("SmtpSetup:Port", value);
                isAdded = true;
            }
            catch {
                isAdded = false;

            }
            await Clients.Caller.SmtpPortAdded(isAdded);
        }
     
        /// <summary>
        /// Checks the string before storing it. Unlike the other setters, it also returns a reason
        /// through ConnectionStringAdded(isAdded, error).
        /// </summary>
        public async Task AddConnectionString(string value)
        {
            bool isAdded = false;
            string error = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Each pair of backslashes becomes one, so text typed as host\\inst is stored
                    // as host\inst.
                    value = value.Replace("\\\\", "\\");
                    // Only the exact text MultipleActiveResultSets=true is accepted, in any letter
                    // case. A form with spaces around the equals sign does not match and is
                    // rejected.
                    bool isFound = value.Contains("MultipleActiveResultSets=true", StringComparison.OrdinalIgnoreCase);
                    if (isFound)
                    {
                        await Configuration.Add("ConnectionStrings:ConnectionString", value);
                        isAdded = true;
                    }
                    else
                    {
                        isAdded = false;
                        error = "Connection String must contain MultipleActiveResultSets=true";
                    }

                }
                else
                {
                    isAdded = false;
                    error = "Cannot add empty or null Connection String";
                }
            }
            catch (Exception ex)
            {
                isAdded = false;
                // A failure inside Add returns the exception's message, not a fixed text.
                error = ex.Message;
            }


            await Clients.Caller.ConnectionStringAdded(isAdded, error);

        }
        
        /// <summary>
        /// Stores the SMTP host as given; AddImapHost does the same for the IMAP section.
        /// </summary>
        public async Task AddSmtpHost(string value)

        {
            bool isAdded = false;
         
            try
            {

                await Configuration.Add("SmtpSetup:Host", value);
                isAdded = true;
            }
            catch {

                isAdded = false;
            }
            await Clients.Caller.SmtpHostAdded(isAdded);
        }
       
        public async Task AddImapPort(string value)

        {
            bool isAdded = false;
          
            try
            {
                await Configuration.Add("ImapSetup:Port", value);
                isAdded = true;
            }
            catch {
                isAdded = false;
            }
            await Clients.Caller.ImapPortAdded(isAdded);
        }
    
        public async Task AddImapHost(string value)

        {
            bool isAdded = false;
           
            try
            {

                await Configuration.Add("ImapSetup:Host", value);
                isAdded = true;
            }
            catch {
                isAdded = false;
            }
            await Clients.Caller.ImapHostAdded(isAdded);
        }
     
        /// <summary>
        /// Writes the page id and then the access token. If the second write throws, the id stays
        /// stored and FacebookAdded(false) is sent.
        /// </summary>
        public async Task AddFacebook(string facebookPageId, string facebookUserAccessToken)
        {
            bool isAdded = false;
            
            try
            {
                await Configuration.Add("FacebookPageId", facebookPageId);
                await Configuration.Add("FacebookUserAccessToken", facebookUserAccessToken);
                isAdded = true;
            }
            catch {
                isAdded = false;
            }
            await Clients.Caller.FacebookAdded(isAdded);
        }
        #endregion


        /// <summary>
        /// Requires all six fields to be non-empty, then registers the user through AccountService
        /// with the machine's public IP. The reply through Result carries isRegistered, which
        /// starts true and is cleared by a failed confirmation mail, a missing IP or registration
        /// errors.
        /// </summary>
        public async Task Register(string Email, string FirstName, string LastName, string UserName, string Password, string RoleName)
        {
            bool isRegistered = true; 
           
            string Error = string.Empty;
            if (!string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(UserName) 
                && !string.IsNullOrEmpty(RoleName) && !string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName))
            {
                #region sendmail
                // The handler captures isRegistered and Error. If OnRegister is raised during the
                // Register call, a non-empty result from the confirmation mail marks the
                // registration failed before the reply is sent.
                AccountService.OnRegister += (sender, args) =>
                {
                    var result = EmailConfirmation.SendConfiramtion(Email, args.Value.FirstName, args.Value.LastName, AccountService, SiteUrl, Configuration);
                    if (!string.IsNullOrEmpty(result))
                    {
                        isRegistered = false;
                        Error = result;
                    }
                };
                #endregion
            
              // A null IP stops registration before the account service is called.
              var IpAddress= PublicIPAddress.GetIP();
                if (IpAddress!=null)
                {               
                    // Errors is null on success. Any list is joined into one string by
                    // HtmlStringExtension.ToString and replaces an error already set by the mail
                    // handler.
                    await AccountService.Register(UserName, FirstName, LastName, Password, Email, RoleName,IpAddress, out IList<string> Errors,false);
                    if (Errors != null)
                    {
                        isRegistered = false;
                        Error = HtmlStringExtension.ToString<string>(Errors);
                    }
                }
                else
                {
                    isRegistered = false;
                    Error = "your public Ip Address Cannot be retrieved. please connect to internet";
                }
               
               
            }
            else
            {
                isRegistered = false;
                Error = "please ensure no field  left nulll or empty";
            }

            await Clients.Caller.Result(isRegistered, Error);
        }
      
        /// <summary>
        /// An empty UserId skips the service call and replies false with an empty error. Otherwise
        /// a null Errors list means the profile was deleted.
        /// </summary>
        public async Task Remove(string UserId)
        {
            bool isRemoved = false;
            string Error = string.Empty;
            if (!string.IsNullOrEmpty(UserId))
            {
                await AccountService.DeletProfile(UserId,out IList<string> Errors);
                if (Errors==null)
                {
                    isRemoved = true;
                }
                else
                {
                    Error = HtmlStringExtension.ToString<string>(Errors);
                    isRemoved = false;
                }
               
            }
            await Clients.Caller.Result(isRemoved, Error);
        }
   
        /// <summary>
        /// Replies with the admin and author accounts. On failure the empty list, an empty name and
        /// a count of 0 are sent with isDone false.
        /// </summary>
        public async Task Get()
        {
            IEnumerable<UserIdentity> Profiles = new List<UserIdentity>();
            bool isDone = true;
            string Error = string.Empty;
            try { 
            var profiles = await AccountService.GetUsers();
           // Keeps users whose Role is exactly Admin or Author, case-sensitive. Where is deferred,
           // so the filter runs again each time Profiles is enumerated by FirstOrDefault, Count
           // and the reply.
           Profiles =  profiles.Where(x => x.Role.Equals("Admin") || x.Role.Equals("Author"));
            }
            catch
            {
                isDone = false;
                Error = "connection failed. please connect to internet";
            }
            // The second argument is the Names of the first matching user, or an empty string when
            // none match.
            await Clients.Caller.GetUsers(Profiles, Profiles.FirstOrDefault() != null ? Profiles.FirstOrDefault().Names : "", Profiles.Count(), isDone,Error);
        }

        /// <summary>
        /// Sends a new confirmation mail without checking the arguments and forwards the returned
        /// string unchanged. Register treats a non-empty value from the same call as an error text.
        /// </summary>
        public async Task ResendEmailCode(string email,string firstName,string lastName)
        {
               
                    string result = EmailConfirmation.SendConfiramtion(email, firstName, lastName, AccountService, SiteUrl, Configuration);
                   
             
             await Clients.Caller.ResendCode(result);
            
        }
    }
}
