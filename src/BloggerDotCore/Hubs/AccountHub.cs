/*
 * Serves account administration over SignalR. Each method calls IAccountService to fetch, list,
 * search or delete user profiles, and sends the outcome only to the calling connection through the
 * typed IAccountHub client. No state is kept between calls. Every exception is caught and turned
 * into a fixed message, so a reply is always sent, and an empty error string means success.
 */
using Admin;
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Interface;
using LordetixTechnologies.EntityFramework.Interface;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    [Authorize(Roles = "Admin")]
    public class AccountHub : Hub<IAccountHub>
    {
        private readonly IAccountService AccountService;
        public AccountHub(IAccountService accountService)
        {
            AccountService = accountService;
        }
        [HubMethodName("GetUser")]
        public async Task GetUser(string UserId)
        {
            UserIdentity user = new();
            string error = string.Empty;
            try
            {
                user = await AccountService.GetUser(UserId);
            }
            catch
            {
                error = "connection failed. please connect to internet";
                // On any failure the caller gets a null user with the same message, whatever the
                // exception was, so clients must treat a null user as the failure case.
                user = null;
            }
            await Clients.Caller.GetUser(user, error);
        }
        [HubMethodName("GetUsers")]
        public async Task GetUsers()
        {
            IEnumerable<UserIdentity> Users = new List<UserIdentity>();
            string error = string.Empty;
            try
            {
                Users = await AccountService.GetUsers();
            }
            catch
            {
                error = "connection failed. please connect to internet";
                Users = null;
            }
            // The count is worked out here. When the lookup failed, Users is null and the count
            // falls back to 0.
            await Clients.Caller.GetUsers(Users, Users?.Count() ?? 0, error);
        }

        [HubMethodName("Remove")]
        public async Task Remove(string UserId)
        {
            bool isDeleted = false;
            string Error = string.Empty;
            // A null or empty id skips the service and replies false with an empty error.
            if (!string.IsNullOrEmpty(UserId))
            {
                try
                {
                    await AccountService.DeletProfile(UserId, out IList<string> Errors);
                    // A null error list means the profile was deleted. Any non-null list, even an
                    // empty one, counts as failure and becomes the error text.
                    if (Errors == null)
                    { isDeleted = true; }
                    else
                    { Error = Errors.ToString<string>(); }
                }
                catch
                {
                    isDeleted = false;
                    Error = "connection field, check the  connection";
                }
            }

            await Clients.Caller.Result(isDeleted, Error);
        }

        [HubMethodName("Removes")]
        public async Task Removes(IEnumerable<string> UserIds)
        {
            bool isDeleted = false;
            string Error = string.Empty;
            // A null list replies false with an empty error. An empty list also ends with false,
            // because the loop never runs.
            if (UserIds != null)
            {
                try
                {
                    foreach (string item in UserIds)
                    {
                        await AccountService.DeletProfile(item, out IList<string> Errors);
                        if (Errors == null)
                        { isDeleted = Error == string.Empty; }
                        else
                        { isDeleted = false; Error = (Error + " " + Errors.ToString<string>()).Trim(); }
                    }
                }
                catch
                {
                    // An exception ends the loop, so ids after the failing one are never tried,
                    // and any collected per-id text is replaced by the fixed message.
                    isDeleted = false;
                    Error = "connection field, check the  connection";
                }
            }

            await Clients.Caller.Result(isDeleted, Error);
        }


        [HubMethodName("SearchUser")]
        public async Task SearchUser(string username)
        {
            IEnumerable<UserIdentity> Users = new List<UserIdentity>();
            string error = string.Empty;
            try
            {
                Users = await AccountService.SearchUser(username);
            }
            catch
            {
                error = "connection failed. please connect to internet";
                Users = null;
            }
            await Clients.Caller.GetUsers(Users, Users?.Count() ?? 0, error);
        }
    }
}
