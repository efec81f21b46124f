/*
 * Contract for account work on the Identity user: registering with a role, password sign-in
 * reported as a SiginOption, lookups and search, profile edit and delete, and tokens for email
 * confirmation, password reset and accepting a new IP address. Each Get...Token method pairs with
 * a Verify or ChangePassword method, and callers hand the token back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LordetixTechnologies.BloggerDotCore.Interface
{
    /// <summary>
    /// Carries the user just created; AccountService raises OnRegister with it only from the
    /// field-based Register overload, and only when no errors came back.
    /// </summary>
    public class RegisterEventArgs : EventArgs
    {
        public UserIdentity Value { get; set; }
    }

    /// <summary>
    /// Methods with out parameters finish their work before they return: the out list is null on
    /// success, else it holds the error texts.
    /// </summary>
    public interface IAccountService
    {
        event EventHandler<RegisterEventArgs> OnRegister;
        Task Register(UserIdentity user, out IList<string> errors);
        Task Register(string userName, string firstName, string lastName, string password, string email, string roleName, string ipAddress, out IList<string> errors, bool emailConfirmed);
        Task Login(string userName, string password, out SiginOption siginOption, bool lockoutOnFailure);
        Task LogOut();
        Task<UserIdentity> GetUser(string id);
        Task<UserIdentity> GetUserByName(string userName);
        Task<UserIdentity> GetUserByEmail(string email);
        Task<IEnumerable<UserIdentity>> GetUsers();
        Task<IEnumerable<UserIdentity>> SearchUser(string text);
        Task EditProfile(UserIdentity user, out IList<string> errors);
        Task DeletProfile(string id, out IList<string> errors);
        Task<string> GetEmailToken(string email);
        Task<string> VerifyEmailCode(string email, string token);
        Task<string> GetPasswordToken(string email);
        Task ChangePassword(string id, string token, string newPassword, out IList<string> errors);
        Task<bool> VerifyIpAddress(string userName, string ipAddress);
        Task<string> GetIpAddressToken(string userName);
        Task<string> VerifyIpAddressCode(string userName, string token, string ipAddress);
    }
}
