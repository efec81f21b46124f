/*
 * Declares the callbacks that deliver account data. They carry a list of user identities with a
 * total user count, a single identity, or a bare success flag, and each is paired with an error
 * message.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    public interface IAccountHub
    {
        /// <summary>
        /// Get users
        /// </summary>
        /// <param name="userIdentities">IEnumerable of UserIdentity</param>
        /// <param name="userCount">total users</param>
        /// <param name="error">Error message</param>
        Task GetUsers(IEnumerable<UserIdentity> userIdentities, int userCount, string error);

        /// <summary>
        /// Get user
        /// </summary>
        /// <param name="userIdentity">UserIdentity</param>
        /// <param name="error">Error message</param>
        Task GetUser(UserIdentity userIdentity, string error);

        /// <summary>
        /// Result of action
        /// </summary>
        /// <param name="isDone">Success of operation</param>
        /// <param name="Error">Error message</param>
        Task Result(bool isDone, string Error);
    }
}
