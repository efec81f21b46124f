/*
 * Declares the settings callbacks. Most report with a single flag whether one setting was saved.
 * Others also return the settings object, the user list with its count, or an error text.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    public interface ISettingHub
    {
        /// <summary>
        /// These single-flag methods carry no error text, unlike Result, GetUsers, ResendCode and
        /// ConnectionStringAdded.
        /// </summary>
        Task TitleAdded(bool isDone);
        Task KeywordAdded(bool isDone);
        Task DescriptionAdded(bool isDone);
        Task MaxPostAdded(bool isDone);
        Task Enabled(bool isDone);
        Task EnabledChange(bool isDone, LordetixTechnologies.BloggerDotCore.Settings configuration);
        Task UsernameAdded(bool isDone);
        Task PasswordAdded(bool isDone);
        Task SmtpPortAdded(bool isDone);
        Task SmtpHostAdded(bool isDone);
        Task ImapHostAdded(bool isDone);
        Task ImapPortAdded(bool isDone);
        Task FacebookAdded(bool isDone);
        Task Result(bool isDone, string Error);
        Task GetUsers(IEnumerable<UserIdentity> userIdentities, string firstUserName, int userCount, bool isDone, string Errors);
        Task TableRoleChange(bool isDone);
        Task ResendCode(string error);
        Task ConnectionStringAdded(bool isAdded, string error);

    }
}
