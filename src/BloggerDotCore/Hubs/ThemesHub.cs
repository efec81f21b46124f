/*
 * Serves admin-only SignalR calls that read, edit and apply blog themes and templates. Each method
 * hands the work to the injected IAdmin service and answers only the calling connection through a
 * typed client callback. Exceptions are swallowed: failures reach the client as false or null,
 * never as a hub error. The only state held is the IAdmin reference, so calls can come in any
 * order.
 */
using Admin;
using LordetixTechnologies.BloggerDotCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    [Authorize(Roles = "Admin")]
    public class ThemesHub : Hub<IThemesHub>
    {
        /// <summary>
        /// This is the only state the hub holds, set once from the constructor.
        /// </summary>
        private readonly IAdmin Admin;
        public ThemesHub(IAdmin adminTask)
        {
            Admin = adminTask;
        }
        [HubMethodName("UpdateTheme")]
        public async Task UpdateTheme(string fileName, string themesName, string Content)
        {
            // An empty Content is not written; the caller gets false.
            bool isUpdated = true;
            if (string.IsNullOrEmpty(Content))
            {
                isUpdated = false;
            }
            try
            {
                if (isUpdated)
                {
                    await Admin.UpdateTheme(fileName, themesName, Content);
                }
            }
            catch { isUpdated = false; }
            // The caller gets true only when Content was non-empty and Admin.UpdateTheme finished
            // without throwing.
            await Clients.Caller.Update(isUpdated);
        }
        [HubMethodName("UpdateTemplate")]
        public async Task UpdateTemplate(string fileName, string Content)
        {
            bool isUpdated = true;
            // As with themes, empty Content is not written and is reported as failed.
            if (string.IsNullOrEmpty(Content))
            {
                isUpdated = false;
            }
            try
            {
                if (isUpdated)
                {
                    await Admin.UpdateTemplate(fileName, Content);
                }
            }
            catch { isUpdated = false; }
            await Clients.Caller.Update(isUpdated);
        }
        [HubMethodName("GetTemplate")]
        public async Task GetTemplate(string fileName)
        {
            // The empty Template is replaced by the fetched one on success or by null on any
            // exception, so the client never receives this placeholder.
            Template response = new();
            try
            {
                response = await Admin.GetTemplate(fileName);
            }
            catch { response = null; }
            // Templates and theme files both reply through the Theme callback, so the client
            // handles both with one handler.
            await Clients.Caller.Theme(response);
        }
        [HubMethodName("GetTheme")]
        public async Task GetTheme(string themeName, string fileName)
        {
            Template response = new();
            try
            {
                response = await Admin.GetTheme(themeName, fileName);
            }
            catch { response = null; }
            await Clients.Caller.Theme(response);
        }
        [HubMethodName("GetThemes")]
        public async Task GetThemes()
        {
            IEnumerable<Template> response = new List<Template>();
            try
            {
                response = await Admin.GetThemes();
            }
            catch { response = null; }
            // On failure response is null and the client receives null; otherwise the themes
            // arrive newest DateTime first.
            await Clients.Caller.Themes(response?.OrderByDescending(x => x.DateTime));
        }
        [HubMethodName("Apply")]
        public async Task Apply(string ThemeName)
        {
            bool response = false;
            try
            {
                await Admin.ApplyTemplate(ThemeName);
                // This is reached only when ApplyTemplate completed without throwing.
                response = true;
            }
            catch { response = false; }
            await Clients.Caller.Applied(response);
        }
    }
}
