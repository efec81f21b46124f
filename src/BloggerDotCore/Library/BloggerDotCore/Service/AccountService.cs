/*
 * Implements the account contract on ASP.NET Core Identity's user, sign-in and role managers. C#
 * async methods cannot have out parameters, so those methods block on the manager's task and
 * return an already completed Task, and their work is done by the time they return. Identity
 * results become null on success or a list of error descriptions through Errors. Token methods
 * encode Identity's tokens as UTF-8 base64url, and the verify methods decode them before checking.
 */
using LordetixTechnologies.BloggerDotCore.Interface;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LordetixTechnologies.BloggerDotCore.Service
{
    /// <summary>
    /// Accounts over Identity's managers. Tokens are handed out in base64url form, so they survive
    /// the trip through a link.
    /// </summary>
    public class AccountService : IAccountService
    {
        /// <summary>
        /// Ties IP tokens to this use: a token from GetIpAddressToken verifies only under the same
        /// provider and purpose.
        /// </summary>
        private const string IpAddressPurpose = "IpAddress";
        /// <summary>
        /// Every registration creates any of these that do not exist yet, before it adds the user
        /// to a role.
        /// </summary>
        private static readonly string[] Roles = { "Admin", "Author", "User" };
        private readonly UserManager<UserIdentity> UserManager;
        private readonly SignInManager<UserIdentity> SignInManager;
        private readonly RoleManager<IdentityRole> RoleManager;
        private readonly IConfiguration Configuration;

        public event EventHandler<RegisterEventArgs> OnRegister;

        public AccountService(UserManager<UserIdentity> userManager, SignInManager<UserIdentity> signInManager, RoleManager<IdentityRole> roleManager, IConfiguration configuration)
        {
            UserManager = userManager;
            SignInManager = signInManager;
            RoleManager = roleManager;
            Configuration = configuration;
        }

        /// <summary>
        /// Unlike the field-based overload, this one never raises OnRegister.
        /// </summary>
        public Task Register(UserIdentity user, out IList<string> errors)
        {
            errors = RegisterUser(user).GetAwaiter().GetResult();
            return Task.CompletedTask;
        }

        public Task Register(string userName, string firstName, string lastName, string password, string email, string roleName, string ipAddress, out IList<string> errors, bool emailConfirmed)
        {
            var user = new UserIdentity
            {
                UserName = userName,
                FirstName = firstName,
                LastName = lastName,
                Password = password,
                Email = email,
                Role = roleName,
                IPAddress = ipAddress,
                EmailConfirmed = emailConfirmed
            };
            // Blocks until creation and role assignment finish, so errors is final and OnRegister
            // receives a user already saved.
            errors = RegisterUser(user).GetAwaiter().GetResult();
            if (errors == null)
            {
                OnRegister?.Invoke(this, new RegisterEventArgs { Value = user });
            }
            return Task.CompletedTask;
        }

        private async Task<IList<string>> RegisterUser(UserIdentity user)
        {
            // All three roles are checked on each call; roles already present are left alone, so
            // each is created once.
            foreach (var role in Roles)
            {
                if (!await RoleManager.RoleExistsAsync(role))
                {
                    await RoleManager.CreateAsync(new IdentityRole(role));
                }
            }
            user.RegisteredDate = DateTime.Now;
            // A null Password is sent as empty text, so it reaches Identity's password checks as a
            // value instead of as a null argument.
            var result = await UserManager.CreateAsync(user, user.Password ?? string.Empty);
            if (result.Succeeded)
            {
                // Runs only after the user exists; if it fails, the created user remains and
                // errors holds the role failure.
                result = await UserManager.AddToRoleAsync(user, user.Role);
            }
            return Errors(result);
        }

        public Task Login(string userName, string password, out SiginOption siginOption, bool lockoutOnFailure)
        {
            // isPersistent is false, so the sign-in cookie lasts only for the browser session;
            // when lockoutOnFailure is true, a wrong password counts toward lockout.
            var result = SignInManager.PasswordSignInAsync(userName, password, false, lockoutOnFailure).GetAwaiter().GetResult();
            if (result.Succeeded)
                siginOption = SiginOption.Valid;
            else if (result.IsLockedOut)
                siginOption = SiginOption.Lock;
            else if (result.IsNotAllowed)
                siginOption = SiginOption.NotConfirm;
            else if (result.RequiresTwoFactor)
                siginOption = SiginOption.VerificationRequest;
            else
                siginOption = SiginOption.Failed;
            return Task.CompletedTask;
        }

        public Task LogOut()
        {
            return SignInManager.SignOutAsync();
        }

        public Task<UserIdentity> GetUser(string id)
        {
            return UserManager.FindByIdAsync(id);
        }

        public Task<UserIdentity> GetUserByName(string userName)
        {
            return UserManager.FindByNameAsync(userName);
        }

        public Task<UserIdentity> GetUserByEmail(string email)
        {
            return UserManager.FindByEmailAsync(email);
        }

        public async Task<IEnumerable<UserIdentity>> GetUsers()
        {
            return await UserManager.Users.OrderByDescending(x => x.RegisteredDate).ToListAsync();
        }

        /// <summary>
        /// Loads every user, then filters in memory on user name, full name and email joined by
        /// spaces, ignoring case; "ada l" matches user "ada" named "Ada Lovelace", and null text
        /// matches everyone, still newest first.
        /// </summary>
        public async Task<IEnumerable<UserIdentity>> SearchUser(string text)
        {
            var users = await GetUsers();
            return users.Where(x => (x.UserName + " " + x.Names + " " + x.Email).Contains(text ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public Task EditProfile(UserIdentity user, out IList<string> errors)
        {
            errors = Errors(UserManager.UpdateAsync(user).GetAwaiter().GetResult());
            return Task.CompletedTask;
        }

        public Task DeletProfile(string id, out IList<string> errors)
        {
            var user = UserManager.FindByIdAsync(id).GetAwaiter().GetResult();
            // An unknown id yields the single error "User Not Found!" and DeleteAsync is never
            // called.
            errors = user == null ? new List<string> { "User Not Found!" } : Errors(UserManager.DeleteAsync(user).GetAwaiter().GetResult());
            return Task.CompletedTask;
        }

        public async Task<string> GetEmailToken(string email)
        {
            var user = await UserManager.FindByEmailAsync(email);
            // The Identity token is turned into base64url so it can sit in a link; VerifyEmailCode
            // decodes it before confirming.
            return Encode(await UserManager.GenerateEmailConfirmationTokenAsync(user));
        }

        public async Task<string> VerifyEmailCode(string email, string token)
        {
            var user = await UserManager.FindByEmailAsync(email);
            if (user == null)
            {
                return "user not found. please try to register";
            }
            var result = await UserManager.ConfirmEmailAsync(user, Decode(token));
            // Returns text in both cases; on failure it is Identity's error descriptions joined by
            // spaces.
            return result.Succeeded ? "your email has been confirmed. please login" : string.Join(" ", Errors(result));
        }

        public async Task<string> GetPasswordToken(string email)
        {
            var user = await UserManager.FindByEmailAsync(email);
            return Encode(await UserManager.GeneratePasswordResetTokenAsync(user));
        }

        public Task ChangePassword(string id, string token, string newPassword, out IList<string> errors)
        {
            var user = UserManager.FindByIdAsync(id).GetAwaiter().GetResult();
            // The token is the encoded form from GetPasswordToken; an unknown id gives one error
            // and no reset is tried.
            errors = user == null ? new List<string> { "User Not Found!" } : Errors(UserManager.ResetPasswordAsync(user, Decode(token), newPassword).GetAwaiter().GetResult());
            return Task.CompletedTask;
        }

        /// <summary>
        /// True when IP verification is off or the user's stored address is this one.
        /// </summary>
        public async Task<bool> VerifyIpAddress(string userName, string ipAddress)
        {
            // With IP verification switched off, every address passes.
            if (!Configuration.Settings.EnableIpVerification)
            {
                return true;
            }
            var user = await UserManager.FindByNameAsync(userName);
            // For an unknown user the left side is null, so the result is true only if ipAddress
            // is null as well.
            return user?.IPAddress == ipAddress;
        }

        public async Task<string> GetIpAddressToken(string userName)
        {
            var user = await UserManager.FindByNameAsync(userName);
            return Encode(await UserManager.GenerateUserTokenAsync(user, TokenOptions.DefaultProvider, IpAddressPurpose));
        }

        /// <summary>
        /// Stores the new address when the token is valid and returns ""; else the error.
        /// </summary>
        public async Task<string> VerifyIpAddressCode(string userName, string token, string ipAddress)
        {
            var user = await UserManager.FindByNameAsync(userName);
            if (user == null)
            {
                return "user not found. please provide correct credential";
            }
            // Checked under the same provider and purpose it was made with, so a token made for
            // another purpose or another user fails.
            if (!await UserManager.VerifyUserTokenAsync(user, TokenOptions.DefaultProvider, IpAddressPurpose, Decode(token)))
            {
                return "Invalid token.";
            }
            user.IPAddress = ipAddress;
            var errors = Errors(await UserManager.UpdateAsync(user));
            // Success yields empty text, so callers test for an empty string, not for null.
            return errors == null ? string.Empty : string.Join(" ", errors);
        }

        /// <summary>
        /// Null means success; callers test errors == null, so an empty list would not count as
        /// success.
        /// </summary>
        private static IList<string> Errors(IdentityResult result)
        {
            return result.Succeeded ? null : result.Errors.Select(x => x.Description).ToList();
        }

        private static string Encode(string token)
        {
            return WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(token));
        }

        /// <summary>
        /// Reverses Encode: Encode("abc") gives "YWJj", and Decode("YWJj") gives "abc". Text that
        /// is not base64url comes back unchanged, and null is decoded as empty text.
        /// </summary>
        private static string Decode(string token)
        {
            try
            {
                return Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(token ?? ""));
            }
            catch (FormatException)
            {
                return token;
            }
        }
    }
}
