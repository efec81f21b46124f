/*
 * Serves the account pages and the string-returning account endpoints: registration, sign-in,
 * email and IP-address confirmation, profile edits, password reset and sign-out, each handing the
 * real work to IAccountService. Most actions first call AddForgery, which issues an antiforgery
 * request token and records it in IWidgetMemoryCache, and many then store a page title in that
 * same cache. Outcomes reach the user as model-level errors on ModelState, shown by the view the
 * action returns, or as plain strings from the API-style actions. The emailed links are built from
 * SiteUrl, so their paths must keep matching the route templates of ConfirmIpAddress, Confirm,
 * ResendEmailCode and ChangePassword. Sign-in is allowed only after the public address from
 * PublicIPAddress.GetIP passes the service's IP check, except for one fixed username.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Interface;
using LordetixTechnologies.Extension;
using BloggerDotCore.Models;
using HtmlTagHelper;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace BloggerDotCore.Controllers
{
    /// <summary>
    ///Account controller to handle all the account
    ///realted functinalties like signup , login ,signout etc
    /// </summary>
    /// 

    [Authorize(Roles = "Admin,Author,User")]
    public class AccountController : Controller
    {
        /// <summary>
        /// Read in two ways: through the indexer for the "Title" key that starts every page title,
        /// and through Settings.SmtpSetup for the mailbox that receives new-IP alerts. It is also
        /// passed to EmailService and EmailConfirmation, which read their own settings from it.
        /// </summary>
        private readonly IConfiguration ConfigurationService;
        private readonly IAccountService Account;
        private readonly IWidgetMemoryCache WidgetMemoryCache;
        private readonly IAntiforgery Antiforgery;
        /// <summary>
        /// Absolute root of the current request: the scheme, then "://", then the host with any
        /// port, and no trailing slash. Every emailed link appends a path that begins with "/" to
        /// it, so those links point back to whichever host the request arrived on.
        /// </summary>
        private string SiteUrl
        {
            get
            {
                return $"{this.Request.Scheme}://{this.Request.Host.ToUriComponent()}";
            }
        }

        /// <summary>
        /// All four dependencies come from dependency injection and are only stored here. No other
        /// state is kept between requests.
        /// </summary>
        public AccountController(IAccountService accountService, IConfiguration configuration, IWidgetMemoryCache widgetMemoryCache, IAntiforgery antiforgery)
        {
            ConfigurationService = configuration;
            Account = accountService;
            WidgetMemoryCache = widgetMemoryCache;
            Antiforgery = antiforgery;
        }




        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// GetAndStoreTokens writes the antiforgery cookie onto the response and returns the
        /// matching request token, which is then recorded in the widget cache. Wait() blocks until
        /// that store finishes, so the token is recorded before the action goes on. Because the
        /// cookie travels in a response header, this must run before any of the response body is
        /// written, which is why each action calls it first.
        /// </summary>
        private void AddForgery()
        {
            var tokens = Antiforgery.GetAndStoreTokens(HttpContext);
            var reqTok = tokens.RequestToken;
            WidgetMemoryCache.AddToken(reqTok).Wait();
        }

        /// <summary>
        /// Create user Account
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        [Route("/account/register")]
        public Task<IActionResult> Register()
        {
            // The GET form only needs a fresh antiforgery token. View() is wrapped in a completed
            // task to match the async signature.
            AddForgery();
            return Task.FromResult<IActionResult>(View());
        }


        /// <summary>
        /// Method that create user account
        /// </summary>
        /// <param name="register"></param>
        /// <returns></returns>
        [HttpPost]
        [AllowAnonymous]
        [Route("/account/register")]
        public async Task<IActionResult> Register(Register register)
        {
            // A new token is issued on every post as well, so a form re-shown after an error
            // carries a current one.
            AddForgery();

            var result = string.Empty;

            // A null model means nothing could be bound. No account is created, and the form is
            // re-shown with the message below.
            if (register != null)
            {
                // Copies the posted fields into the identity the service stores. It also records
                // the public IP from PublicIPAddress.GetIP, reads an uploaded image into bytes
                // through GetByteImage (or leaves it null when none was sent), and maps the posted
                // role through Register.GetRole.
                var identity = new UserIdentity
                {
                    Email = register.Email,
                    FirstName = register.FirstName,
                    LastName = register.LastName,
                    Password = register.Password,
                    PhoneNumber = register.PhoneNumber,
                    UserName = register.UserName,
                    IPAddress = PublicIPAddress.GetIP(),
                    UserImage = register.UserImage == null ? null : register.UserImage.OpenReadStream().GetByteImage(),
                    Role = Models.Register.GetRole(register.Role)
                };

                // A null address means the IP lookup gave nothing. Registration is then refused
                // outright, because every later sign-in compares against the address stored here.
                if (identity.IPAddress != null)
                {
                    // require confirmation; only an Admin may leave it out
                    if (register.Verify == true || !User.IsInRole("Admin"))
                    {
                        // The service returns a task but fills its out list as soon as the call
                        // returns, so Error is read only after the await. A null list means the
                        // account was created, and any other value holds the service's error
                        // messages.
                        await Account.Register(identity, out IList<string> Error);

                        if (Error == null)
                        {

                            // SendConfiramtion returns an empty string when the confirmation mail
                            // was sent, and otherwise the text to show the user.
                            var response = EmailConfirmation.SendConfiramtion(register.Email, register.FirstName, register.LastName,
                                Account, SiteUrl, ConfigurationService);


                            if (response == string.Empty)
                            {
                                // The email address goes into the path exactly as posted, and it
                                // lands in the {email} segment of ResendEmailCode's route.
                                var href = $"/account/resendemailcode/{register.Email}";

                                result = "Please check your mail. Confirmation Code has been sent to the provided mail \r\n" +
                              $" <a href='{href}'  style='color:red' > Resend Confirmation Code </a>";

                                // Success is also reported through AddModelError, because that is
                                // the only message channel the Register view receives here. The
                                // user stays on the form, which now shows the resend link.
                                ModelState.AddModelError(string.Empty, result);
                            }
                            else
                            {
                                ModelState.AddModelError(string.Empty, response);
                            }
                        }
                        else
                        {
                            // The ToString<string> extension collapses the service's error list
                            // into one string for the single model-level entry.
                            var error = Error.ToString<string>();
                            ModelState.AddModelError(string.Empty,error);
                        }

                    }
                    else
                    {
                        // This branch is reached only when the caller is an Admin and Verify is
                        // not true. The account is marked as already confirmed, no mail is sent,
                        // and success redirects instead of re-showing the form.
                        identity.EmailConfirmed = true;
                        await Account.Register(identity, out IList<string> Error);

                        if (Error == null)
                        {

                            // A "/" is prefixed before the local check. For example, "admin/posts"
                            // becomes "/admin/posts", which passes. "/evil.host" becomes
                            // "//evil.host", which IsLocalUrl rejects, so the user goes to the
                            // root instead.
                            if (register.ReturnUrl != null && Url.IsLocalUrl($"/{register.ReturnUrl}"))
                            {
                                return Redirect($"/{register.ReturnUrl}");
                            }
                            else
                            {
                                return Redirect("/");
                            }


                        }
                        else
                        {

                            var error = Error.ToString<string>();
                            ModelState.AddModelError(string.Empty,error );
                        }
                    }

                }
                else
                {
                    ModelState.AddModelError(string.Empty, "please connect to internet to retrive your public ip address");
                }

            }
            else
            {
                ModelState.AddModelError(string.Empty, "please  details must not left empty");
            }

            // View() is given no model, so on every failure path the form comes back without the
            // posted values, carrying only the messages added above.
            return View();
        }

        /// <summary>
        /// Method that create user account
        /// </summary>
        /// <param name="register"></param>
        /// <returns></returns>
        [HttpPost]
        [AllowAnonymous]
        [Route("/account/registeruser")]
        public async Task<string> RegisterUser(Register register)
        {
            // This is the string-returning version of the Register post, for callers that want
            // text rather than a page. It follows the same decisions, but each outcome is assigned
            // to result. The Admin no-verify branch returns "Successfully" instead of redirecting,
            // and ReturnUrl is ignored.
            AddForgery();

            var result = string.Empty;

            // Any exception from the image read, the IP lookup, registration or the email helper
            // is caught below and returned as its message. This keeps the endpoint's reply a plain
            // string even on failure.
            try
            {
                if (register != null)
                {
                    var identity = new UserIdentity
                    {
                        Email = register.Email,
                        FirstName = register.FirstName,
                        LastName = register.LastName,
                        Password = register.Password,
                        PhoneNumber = register.PhoneNumber,
                        UserName = register.UserName,
                        IPAddress = PublicIPAddress.GetIP(),
                        UserImage = register.UserImage == null ? null : register.UserImage.OpenReadStream().GetByteImage(),
                        Role = Models.Register.GetRole(register.Role)
                    };

                    if (identity.IPAddress != null)
                    {
                        // Same rule as the page version: confirmation by email is skipped only
                        // when an Admin posts with Verify not set to true.
                        if (register.Verify == true || !User.IsInRole("Admin"))
                        {
                            await Account.Register(identity, out IList<string> errors);
                            if (errors == null)
                            {
                                var message = EmailConfirmation.SendConfiramtion(register.Email, register.FirstName, register.LastName,
                              Account, SiteUrl, ConfigurationService);

                                // An empty string from the mail helper means the mail was sent.
                                // That is replaced with the instruction text and a resend link,
                                // and any other text is passed back as it is.
                                if (message == string.Empty)
                                {
                                    var href = $"/account/resendemailcode/{register.Email}";

                                    result = "Please check your mail. Confirmation Code has been sent to the provided mail \r\n" +
                                  $" <a href='{href}'  style='color:red' > Resend Confirmation Code </a>";
                                }
                                else
                                {
                                    result = message;
                                }
                            }
                            else
                            {

                                result = errors.ToString<string>();
                            }
                        }
                        else
                        {
                            // The account is stored as already confirmed, so it can sign in
                            // without any mail round-trip.
                            identity.EmailConfirmed = true;
                            await Account.Register(identity, out IList<string> error);
                            if (error == null)
                            {
                                result = "Successfully";
                            }
                            else
                            {

                                result = error.ToString<string>();
                            }
                        }
                    }
                    else
                    {
                        // Here the IP lookup failed, and nothing was registered.
                        result = "please connect to internet to retrive your public ip address";
                    }
                }
                else
                {
                    result = "please any information must not left empty";
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is returned. Its type and stack are dropped.
                result = ex.Message;
            }


            return result;
        }

        /// <summary>
        /// allow user to resend email confirmation code
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        [AllowAnonymous]
        [Route("/account/resendemailcode/{email}")]
        public async Task<IActionResult> ResendEmailCode(string email)
        {
            // The pattern match admits only a non-null UserIdentity, so an unknown email, or a
            // null result from the service, takes the "user not found" branch.
            if (await Account.GetUserByEmail(email) is UserIdentity user)
            {
                // The first and last names stored on the account fill the mail, so a resend
                // matches what was sent at registration.
                var message = EmailConfirmation.SendConfiramtion(email, user.FirstName, user.LastName,
                Account, SiteUrl, ConfigurationService);

                if (message == string.Empty)
                {
                    ModelState.AddModelError(string.Empty,"Please check your mail. Confirmation Code has been sent to the provided mail \r\n" +
                      $" <a href='/account/resendemailcode/{email}'  style='color:red' > Resend Confirmation Code </a>");
                }
                else
                {
                    ModelState.AddModelError(string.Empty, message);

                }
            }
            else
            {
                ModelState.AddModelError(string.Empty, "user not found. please try to register before resending the confirmation code");
            }

            // The Register view is rendered by name without a model, so the message shows on an
            // empty registration form whichever branch ran.
            return View("Register");
        }




        /// <summary>
        /// Login a user account
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        [Route("/account/login/{returnUrl?}")]
        public async Task<IActionResult> Login(string ReturnUrl)
        {
            // Renders the login form after issuing a token. View() is wrapped in a completed task
            // and awaited only to fit the async signature.
            AddForgery();
            var result = await Task.FromResult(View());
           
            return result; 
        }


        /// <summary>
        /// Method that login a user.
        /// first step is to validate if the account is verify
        /// then secondly sigin the user account
        /// </summary>
        /// <param name="login"></param>
        /// <param name="ReturnUrl"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("/account/login/{returnUrl?}", Name = nameof(Login))]
        [AllowAnonymous]
        public async Task<IActionResult> Login([Bind(nameof(Models.Login.UserName), nameof(Models.Login.Password))] Login login, string ReturnUrl = null)
        {
            // Bind lets only UserName and Password from the request into the model. Everything
            // below runs inside one try, so the catch at the end decides how failures from the
            // lookup, sign-in or alert mail are shown.
            try
            {

                AddForgery();
                // Wait() blocks until the title is stored, so it is set before anything is
                // rendered.
                WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Login").Wait();

                // A null or empty ReturnUrl becomes "/", and any other value is percent-decoded.
                // For example, "%2Fadmin%2Fposts" becomes "/admin/posts".
                if (ReturnUrl != null)
                    ReturnUrl = !string.IsNullOrEmpty(ReturnUrl) ? Uri.UnescapeDataString(ReturnUrl) : "/";
                else
                    ReturnUrl = "/";

                // Only app-relative paths survive. An absolute address, or one that starts with
                // "//", fails IsLocalUrl and is replaced by "/", so the Redirect below never
                // leaves the site.
                if (!Url.IsLocalUrl(ReturnUrl))
                    ReturnUrl = "/";

                // validate login
                if (login != null && login.UserName != null)
                {

                    var validate = false;

                    // An ordinal, case-sensitive match on the trimmed name "SiteKeeper" skips the
                    // IP check entirely. The same name decides in the catch block whether
                    // exception text is shown.
                    if (login.UserName.Trim().Equals("SiteKeeper"))
                    {
                        validate = true;
                    }
                    else
                    {
                        // allow login if ipaddress hasn't change 

                        if (PublicIPAddress.GetIP() is string ip)
                        {
                            // A true result lets the sign-in go ahead. A false result sends the
                            // new-address email below instead, and no password check is attempted.
                            validate = await Account.VerifyIpAddress(login.UserName, ip);
                        }
                        else
                        {
                            // With no public address there is nothing to compare, so the form is
                            // returned at once, and the title and token set above still apply.
                            ModelState.AddModelError(string.Empty, "please connect to internet to retrive your public ip address");
                            return View();
                        }
                    }


                    if (validate == true)
                    {


                        // As with Register, the out state is filled when the call returns, and it
                        // is read after the await. The switch below maps each state to a redirect
                        // or a message.
                        await Account.Login(login.UserName, login.Password, out SiginOption state, true);

                        switch (state)
                        {
                            // Only a valid sign-in leaves the page. It goes to ReturnUrl, which
                            // has already been decoded and limited to local paths.
                            case SiginOption.Valid:

                                // redirect user if account is valid

                                return Redirect(ReturnUrl);
                            // The lock message is fixed text here, and it does not read the
                            // lockout duration from anywhere.
                            case SiginOption.Lock:

                                ModelState.AddModelError(string.Empty,
                                    "your account has been locked. your account will be unlock after 200 sencods"
                                );


                                break;
                            case SiginOption.NotConfirm:

                                ModelState.AddModelError(string.Empty, "please confirm your email");
                                break;
                            case SiginOption.VerificationRequest:

                                ModelState.AddModelError(string.Empty, "Two Factor Verificaion Enable");
                                break;

                            // Every other state, including wrong credentials, gets the same
                            // generic message. This way the reply does not show which part of the
                            // credentials was wrong.
                            default:
                                ModelState.AddModelError(string.Empty, "user not found. please provide correct credential");
                                break;
                        }
                    }
                    else
                    {
                        // The address check failed, so a confirmation mail is built instead of
                        // signing in. Its link points at ConfirmIpAddress with the username and a
                        // token issued by the service.
                        var builder = new StringBuilder();

                        var ipToken = await Account.GetIpAddressToken(login.UserName);

                        // The username is data-escaped and the token is URL-encoded, so characters
                        // such as "+", "/" and "=" in a token survive as path data. For example,
                        // "a+b/c=" becomes "a%2bb%2fc%3d". UrlPathEncode then handles only spaces
                        // and non-ASCII characters, and it leaves the existing "%" escapes alone.
                        var confirmLink = HttpUtility.UrlPathEncode($"{SiteUrl}/account/confirmIpaddress/" +
                            $"{Uri.EscapeDataString(login.UserName)}/{HttpUtility.UrlEncode(ipToken)}");

                        builder.AppendLine("<div style='display: block; position: relative; border: 1px solid gainsboro; box-shadow: 5px 5px gainsboro; width: 70 %; min-height: 300px; margin-left: auto; margin-right: auto;'>");
                        builder.AppendLine("<h1 style=''ont-family:'Segoe UI', Tahoma, Geneva, Verdana, sans-serif; font-style: italic; margin-bottom: 30px; border-bottom: 1px solid gainsboro; text-align:center;'> Confirm Your Email </h5>");
                        builder.AppendLine("<div style='line-height: 1.5em;'>");
                        builder.AppendLine("<p style='font-size: 17px; font-family: 'Franklin Gothic Medium', 'Arial Narrow', Arial, sans-serif; padding: 10px; margin-top: 15px; text-indent: 10px; color: gray;'>we've noticed  that new IpAddress is trying to access the admin page " +
                            " <br/> <br/> The Confirmation token will exipre after 15minutes</p>");
                        builder.AppendLine("<div style='display: flex; position: relative; justify-content: center;'>");
                        builder.AppendLine($"<a href={confirmLink} style='border: 1px solid gainsboro; text-decoration: underline; color: white; background-color: red; opacity: 0.9; border-radius: 10px; padding:15px; text-align: center; font-size: 18px; margin-bottom:30px; margin-top: 20px;'>Click Here to verify your IpAddress</a>");
                        builder.AppendLine("</div>");
                        builder.AppendLine("</div>");
                        builder.AppendLine("</div>");

                        var emailMessage = builder.ToString();

                        // The mail service is built here from configuration rather than injected,
                        // so it reads its SMTP settings directly.
                        IEmailService emailService = new EmailService(ConfigurationService);
                        var email = new Email();

                        // The alert goes to the configured SMTP account's own address, not to the
                        // user who is signing in. That mailbox therefore has to approve every new
                        // address.
                        var username = ConfigurationService.Settings.SmtpSetup.UserName;
                        email.To = username;
                        email.ToName = username;
                        email.Subject = "New Ip Address Deteacted";
                        email.Body = emailMessage;
                        email.IsBodyHtml = true;

                        // Wait() blocks until the send completes. A failed send surfaces as an
                        // exception that the catch below handles.
                        emailService.SendAsync(email).Wait();

                        ModelState.AddModelError(string.Empty, " New IpAddress Deteacted! Verification code has been sent to the email address!");

                    }

                }
                else
                {

                    // This is reached when the model is null or the username is missing. An absent
                    // password is left for the service to reject.
                    ModelState.AddModelError(string.Empty, "username and password is required");
                }

            }
            catch (Exception ex)
            {

                // The null-conditional chain copes with a null model. For the "SiteKeeper" name
                // the exception message is shown on the form, and every other user is sent to the
                // generic error page.
                if (login?.UserName?.Trim().Equals("SiteKeeper") == true)
                {
                    ModelState.AddModelError(string.Empty, ex.Message);
                }
                else
                    return Redirect("/home/error");

            }

            // Every non-redirect path ends here, with the login form and whatever messages were
            // added.
            return View();

        }

        /// <summary>
        /// method that validate if a user ipaddress has change
        /// </summary>
        /// <param name="username"></param>
        /// <param name="Token"></param>
        /// <returns></returns>
        [Route("/account/confirmIpaddress/{username}/{token}")]
        [AllowAnonymous]
        public async Task<IActionResult> ConfirmIpAddress(string username, string Token)
        {

            // This is the target of the new-address email link. It uses the same public-address
            // lookup as Login to pick the address that is checked against the emailed token.
            AddForgery();
            WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Confirm Address").Wait();

            if (PublicIPAddress.GetIP() is string ip)
            {

                // A null or empty string from the service means the address was accepted. Anything
                // else is the service's reason for refusing it.
                var result = await Account.VerifyIpAddressCode(username, Token, ip);

                if (string.IsNullOrEmpty(result) == true)
                {
                    ModelState.AddModelError(string.Empty, "Your IpAddress has been validated");
                }
                else
                {
                    ModelState.AddModelError(string.Empty, result);
                }
            }
            else
            {
                ModelState.AddModelError(string.Empty, "Fail to validate your Ipaddress. please connect to internet to retrive your public ip address ");
            }




            // The Login view is returned by name, so the user sees the result on the sign-in form
            // and can try again straight away.
            return View("Login");
        }

        /// <summary>
        /// Method that confirm a new user account
        /// </summary>
        /// <param name="userEmail"></param>
        /// <param name="Token"></param>
        /// <returns></returns>
        [Route("/account/confirm/{userEmail}/{token}")]
        [AllowAnonymous]
        public async Task<IActionResult> Confirm(string userEmail, string Token)
        {

            // This is the target of the confirmation email link. Its route segments supply the
            // address and the token.
            AddForgery();
            WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Confirm").Wait();

            // Whatever string the service returns, whether success or a reason for failure, is
            // shown as one model-level message on the login form.
            var result = await Account.VerifyEmailCode(userEmail, Token);


            ModelState.AddModelError(string.Empty, result);

            return View("Login");
        }

        /// <summary>
        /// get user account
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        [Route("/account/edit/{userId}")]
        public async Task<IActionResult> Edit(string userId)
        {
            try
            {
                // If GetUser returns null, reading user.Id throws. The catch then turns that, like
                // any other failure here, into a 400 response.
                AddForgery();
                WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Update Profile").Wait();

                var user = await Account.GetUser(userId);

                // Only the display fields are copied. Name is taken from the identity's Names
                // value.
                var account = new ViewAccount
                {
                    Id = user.Id,
                    Name = user.Names,
                    UserName = user.UserName,
                    Email = user.Email,
                    Role = user.Role,
                    EmailConfirmed = user.EmailConfirmed,
                    RegisteredDate = user.RegisteredDate

                };

                return View(account);
            }
            catch
            {
                return BadRequest();
            }

        }

        /// <summary>
        /// update user Account
        /// </summary>
        /// <param name="userAccount"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("/account/edit", Name = nameof(Edit))]
        public async Task<IActionResult> Edit([Bind(nameof(ViewAccount.Email), nameof(ViewAccount.Id))] ViewAccount userAccount)
        {
            // Bind admits only Email and Id, so any other posted ViewAccount fields are never
            // bound, and only the email can change through this action.
            AddForgery();
            WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Update Profile").Wait();

            // an account is changed by its owner or by an Admin
            if (userAccount != null && await Account.GetUser(userAccount.Id) is UserIdentity user
                && (User.IsInRole("Admin") || user.UserName == User.Identity.Name))
            {

                // The loaded identity is changed in place, so every field except Email keeps its
                // stored value when it is passed to EditProfile.
                user.Email = userAccount.Email;

                // The out list follows the service pattern: null means the update succeeded, and
                // anything else holds the error messages.
                await Account.EditProfile(user, out IList<string> Error);

                if (Error == null)
                {
                    return Redirect("/admin");
                }
                ModelState.AddModelError(string.Empty, Error.ToString<string>());
            }
            else
            {

                // One message covers three cases: a missing model, an unknown id, and a caller who
                // is neither an Admin nor the owner.
                ModelState.AddModelError(string.Empty, "account is not found");
            }
            // View() is returned without a model, so the form comes back empty apart from the
            // messages.
            return View();
        }

        /// <summary>
        /// update user Account
        /// </summary>
        /// <param name="userAccount"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("/account/editprofile", Name = nameof(EditProfile))]
        public async Task<IActionResult> EditProfile(ViewProfile userAccount)
        {
            // Edits the signed-in user's own profile. The account is found by the authenticated
            // name, not by any id in the post.
            AddForgery();
            WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Update Profile").Wait();

            if (User.Identity.IsAuthenticated == true)
            {

                if (userAccount != null)
                {

                    var user = await Account.GetUserByName(User.Identity.Name);

                    // The ?? operator keeps stored values only for null fields. An empty string
                    // does replace the old value, so an Email of "" is saved as "".
                    user.Email = userAccount.Email ?? user.Email;
                    user.FirstName = userAccount.FirstName ?? user.FirstName;
                    user.LastName = userAccount.LastName ?? user.LastName;
                    user.PhoneNumber = userAccount.PhoneNumber ?? user.PhoneNumber;
                    // A missing upload keeps the stored image, and a new upload is read into bytes
                    // through GetByteImage.
                    user.UserImage = userAccount.UserImage == null ? user.UserImage : userAccount.UserImage.OpenReadStream().GetByteImage();

                    await Account.EditProfile(user, out IList<string> Error);

                    if (Error == null)
                    {
                        // On success the user goes to the posted ReturnUrl, or to "/" when none
                        // was sent.
                        return Redirect(userAccount.ReturnUrl ?? "/");
                    }
                    ModelState.AddModelError(string.Empty, Error.ToString<string>());

                }
                else
                {

                    ModelState.AddModelError(string.Empty, "account is not found");
                }
            }
            else
            {

                ModelState.AddModelError(string.Empty, "please login your account. cannot edit unauthorize account");
            }

            // Every failure path redirects. A redirect starts a new request, so the ModelState
            // messages added above do not go with it.
            return Redirect("/home/error");
        }

        /// <summary>
        /// get user account
        /// </summary>
        /// <returns></returns>
        [Route("/account/getuser")]
        public async Task<UserIdentity?> GetUser()
        {
            // Starts with an empty UserIdentity, so a caller with no name gets an empty object
            // rather than null. Only a lookup by name can replace it.
            UserIdentity? account = new UserIdentity();

            WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Get User").Wait();

            var username = User.Identity.Name;

            if (!string.IsNullOrEmpty(username))
            {
                account = await Account.GetUserByName(username);
            }

            return account;
        }

        /// <summary>
        /// get all user account
        /// </summary>
        /// <returns></returns>
        [Route("/account/getusers")]
        [Authorize(Roles = "Admin")]
        public async Task<IEnumerable<UserIdentity>?> GetUsers()
        {
            // This attribute and the class-level one must both pass, so in effect only Admins
            // reach this action.
            WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Get User").Wait();

            var users = await Account.GetUsers();

            return users;
        }

        /// <summary>
        /// update user Account for Api
        /// </summary>
        /// <param name="userAccount"></param>
        /// <returns></returns>
        [HttpPost]
        [Authorize(Roles = "Admin")]
        [Route("/account/updateuser")]
        public async Task<string> UpdateProfile(APIProfile userAccount)
        {
            // This is the Admin-only string endpoint for editing any account by the Id in the
            // post. The fields are merged with the same null-keeps-old rule as EditProfile.
            AddForgery();
            var result = string.Empty;
            WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Update Profile").Wait();

            if (userAccount != null)
            {

                var user = await Account.GetUser(userAccount.Id);

                // An unknown id returns at once, before any field is touched or saved.
                if (user == null)
                {
                    return "User Not Found!";
                }

                // Null fields keep their stored values, while empty strings overwrite them.
                user.Email = userAccount.Email ?? user.Email;
                user.FirstName = userAccount.FirstName ?? user.FirstName;
                user.LastName = userAccount.LastName ?? user.LastName;
                user.PhoneNumber = userAccount.PhoneNumber ?? user.PhoneNumber;
                user.UserImage = userAccount.UserImage == null ? user.UserImage : userAccount.UserImage.OpenReadStream().GetByteImage();

                await Account.EditProfile(user, out IList<string> Error);

                if (Error == null)
                {
                    result = "success";
                }
                else
                {

                    result = Error.ToString<string>();
                }
            }
            else
            {

                // Returned when the model could not be bound at all.
                result = "Parameters cannot be null or empty";
            }

            return result;
        }

        /// <summary>
        /// remove ueer account
        /// </summary>
        /// <param name="removeUser"></param>
        /// <returns></returns>
        [HttpPost]
        [Authorize(Roles = "Admin")]
        [Route("/account/removeuser")]
        public async Task<string> RemoveUser(RemoveUser removeUser)
        {
            // The id is read straight from the model. An empty or missing id skips the service
            // call, and the action then returns an empty string.
            var id = removeUser.Id;
            var result = string.Empty;

            if (string.IsNullOrEmpty(id) == false)
            {
                try
                {
                    // The out list follows the service pattern: null means the account was
                    // removed. An exception from the call is caught below and returned as its
                    // message.
                    await Account.DeletProfile(id, out IList<string> Errors);


                    if (Errors == null)
                    {
                        result = "success";
                    }
                    else
                    {

                        result = Errors.ToString<string>();

                    }

                }
                catch (Exception ex)
                {
                    result = ex.Message;
                }
            }

            // The reply is an empty string when no id was given, "success" when the account was
            // removed, and error text otherwise.
            return result;
        }

        /// <summary>
        /// a method to request the changing users password
        /// 
        /// </summary>
        /// <returns></returns>
        [Route("/account/resetpassword")]
        [AllowAnonymous]
        public Task<IActionResult> ResetPassword()
        {

            // The GET form only needs a fresh token and its title. View() is wrapped in a
            // completed task to match the async signature.
            AddForgery();
            WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Reset Password").Wait();

            return Task.FromResult<IActionResult>(View());
        }

        /// <summary>
        /// method to send reset password token to the specified user
        /// </summary>
        /// <param name="resetPassword"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("/account/resetpassword")]
        [AllowAnonymous]
        public async Task<IActionResult> ResetPassword([Bind(nameof(Models.ResetPassword.Email))] ResetPassword resetPassword)
        {

            AddForgery();
            WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Reset Password").Wait();

            // Bind admits only Email. If validation fails, nothing is looked up, and the view
            // comes back with the validation messages alone.
            if (ModelState.IsValid == true)
            {
                // A lookup by email that gives no UserIdentity leads to the "not found" message,
                // which includes the posted address.
                if (await Account.GetUserByEmail(resetPassword.Email) is UserIdentity user)
                {
                    var resetToken = await Account.GetPasswordToken(resetPassword.Email);
                    // The link targets ChangePassword's "{userid}/{token}" route. The id and token
                    // are each URL-encoded so that "/", "+" and "=" stay inside their own segment,
                    // and then UrlPathEncode deals only with spaces and non-ASCII characters.
                    var messageLink = HttpUtility.UrlPathEncode($"{SiteUrl}/account/changepassword/" +
                        $"{HttpUtility.UrlEncode(user.Id)}/{HttpUtility.UrlEncode(resetToken)}");

                    var builder = new StringBuilder();
                    builder.AppendLine("<div style='display: block; position: relative; border: 1px solid gainsboro; box-shadow: 5px 5px gainsboro; width: 70 %; min-height: 300px; margin-left: auto; margin-right: auto;'>");
                    builder.AppendLine("<h1 style=''ont-family:'Segoe UI', Tahoma, Geneva, Verdana, sans-serif; font-style: italic; margin-bottom: 30px; border-bottom: 1px solid gainsboro; text-align:center;'> Reset Your Password </h5>");
                    builder.AppendLine("<div style='line-height: 1.5em;'>");
                    builder.AppendLine("<p style='font-size: 17px; font-family: 'Franklin Gothic Medium', 'Arial Narrow', Arial, sans-serif; padding: 10px; margin-top: 15px; text-indent: 10px; color: gray;'>we discovered that you forget your password, the only way to retrieve it is to reset it. " +
                        " <br/> <br/> The Confirmation token will exipre after 15minutes</p>");
                    builder.AppendLine("<div style='display: flex; position: relative; justify-content: center;'>");
                    builder.AppendLine($"<a href={messageLink} style='border: 1px solid gainsboro; text-decoration: underline; color: white; background-color: red; opacity: 0.9; border-radius: 10px; padding:15px; text-align: center; font-size: 18px; margin-bottom:30px; margin-top: 20px;'>Click Here to reset</a>");
                    builder.AppendLine("</div>");
                    builder.AppendLine("</div>");
                    builder.AppendLine("</div>");

                    var message = builder.ToString();

                    IEmailService emailService = new EmailService(ConfigurationService);
                    var email = new Email();
                    email.To = resetPassword.Email;
                    email.ToName = resetPassword.Email;
                    email.Subject = "Reset Password";
                    email.Body = message;
                    email.IsBodyHtml = true;

                    // The send is awaited here, so a failed send escapes this action, since no
                    // catch surrounds it.
                    await emailService.SendAsync(email);

                    // The success message is shown on the same form, which is re-rendered without
                    // a model.
                    ModelState.AddModelError(string.Empty, "Reset code has been sent to the provided mail");
                }
                else
                {
                    ModelState.AddModelError(string.Empty, $"{resetPassword.Email}   not found in our system!");
                }
            }

            return View();
        }

        /// <summary>
        /// allow user to provide new password if the token provided is valid
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="Token"></param>
        /// <returns></returns>
        [Route("/account/changepassword/{userid}/{token}")]
        [AllowAnonymous]
        public Task<IActionResult> ChangePassword(string userId, string Token)
        {
            // This is the target of the reset email link. It puts the user id and token from the
            // route into the model, so the form it renders has both values for the post.
            AddForgery();
            WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Change Password").Wait();
            var result = new ChangePassword
            {
                Id = userId,
                Token = Token
            };
            return Task.FromResult<IActionResult>(View(result));
        }

        /// <summary>
        /// allow users to change his/her password
        /// </summary>
        /// <param name="changePassword"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("/account/changepassword", Name = nameof(ChangePassword))]
        [AllowAnonymous]
        public async Task<IActionResult> ChangePassword([Bind(nameof(Models.ChangePassword.NewPassword), nameof(Models.ChangePassword.Id), nameof(Models.ChangePassword.Token))] ChangePassword changePassword)
        {
            // Bind admits only NewPassword, Id and Token, so the form must send all three back.
            AddForgery();
            WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Change Password").Wait();

            if (this.ModelState.IsValid == true)
            {
                // The service checks the token against the user id and sets the new password. Its
                // out list is null on success, and otherwise holds the errors.
                await Account.ChangePassword(changePassword.Id, changePassword.Token, changePassword.NewPassword, out IList<string> Error);


                if (Error == null)
                {
                    ModelState.AddModelError(string.Empty, "your password has been changes successfully");
                    // On success the Login view is rendered directly with the success message, and
                    // the address bar still shows the change-password path.
                    return View("Login");
                }
                else
                {

                    var error = Error.ToString<string>();
                    ModelState.AddModelError(string.Empty, error);
                }
            }
            else
            {
                ModelState.AddModelError(string.Empty, "please make sure all required fields not left null or empty");
            }

            // On failure the bound model is passed back, so the id and token stay in the form and
            // the user can try again.
            return View(changePassword);
        }

        /// <summary>
        /// signout user
        /// </summary>
        /// <returns></returns>
        [Route("/account/logout")]
        public async Task<IActionResult> Logout()
        {

            // Sets the title, signs out through the service, and then redirects. Because it
            // redirects, the new request after sign-out reaches the login page as an anonymous
            // user.
            WidgetMemoryCache.AddTitle($"{ConfigurationService["Title"]} - Logout").Wait();

            await Account.LogOut();

            return Redirect("/account/login");
        }
    }
}
