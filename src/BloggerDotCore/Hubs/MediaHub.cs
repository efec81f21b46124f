/*
 * Serves the media library to the admin client. Files are fetched from IAdmin by category or by
 * name, any index.html entry is filtered out, and the list is sent to the caller along with the
 * BlogAddress setting. The delete methods pass one URL or many to IAdmin.DeleteMedia and answer
 * with a flag and a message. Nothing is shared between calls beyond the injected services.
 */
using Admin;
using LordetixTechnologies.BloggerDotCore;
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
    [Authorize(Policy = "AdminPolicy")]
    public class MediaHub : Hub<IMediaHub>
    {
        private readonly IAdmin Admin;
        private readonly IConfiguration Configuration;
        /// <summary>
        /// Looked up in configuration on every access rather than cached in the constructor.
        /// </summary>
        private string Url => Configuration["BlogAddress"].ToString();
        public MediaHub(IAdmin adminTask, IConfiguration configuration)
        {
            Admin = adminTask;
            Configuration = configuration;
        }
        [HubMethodName("GetFileByCategory")]
        public async Task GetFileByCategory(string Category)
        {
            // A null or empty category sends no reply at all, unlike the delete methods, which
            // always answer.
            if (!string.IsNullOrEmpty(Category))
            {
                IEnumerable<FileModel> fileModels = new List<FileModel>();
                string error = string.Empty;
                try
                {
                    var files = await Admin.GetFileByCategory(Category);
                    // Where is deferred, so the index.html filter runs when the list is
                    // enumerated, after this try block. The comparison ignores case, so INDEX.HTML
                    // is dropped as well.
                    fileModels = files.Where(x => !x.FileName.Equals("index.html", StringComparison.OrdinalIgnoreCase));
                }
                catch
                {
                    error = "connection failed. please connect to internet";
                    fileModels = null;
                }
                await Clients.Caller.Files(fileModels, Url, error);
            }
        }

        [HubMethodName("GetFileByName")]
        public async Task GetFileByName(string Name, string Category)
        {
            // Only the name is required. Category is passed through even when it is null or empty.
            if (!string.IsNullOrEmpty(Name))
            {
                IEnumerable<FileModel> fileModels = new List<FileModel>();
                string error = string.Empty;
                try
                {
                    var files = await Admin.GetFileByName(Name, Category);
                    fileModels = files.Where(x => !x.FileName.Equals("index.html", StringComparison.OrdinalIgnoreCase));
                }
                catch
                {
                    error = "connection failed. please connect to internet";
                    fileModels = null;
                }
                await Clients.Caller.Files(fileModels, Url, error);
            }
        }

        [HubMethodName("DeleteFile")]
        public async Task DeleteFile(string url)
        {
            bool isDone = false;
            string error = string.Empty;
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    await Admin.DeleteMedia(url);
                    isDone = true;
                }
                catch
                {
                    isDone = false;
                    error = "connection failed. please connect to internet";
                }
            }
            else
            {
                // A null or empty URL is answered with false and the no file selected message,
                // without calling IAdmin.
                isDone = false;
                error = "no file selected";
            }
            await Clients.Caller.Delete(isDone, error);
        }

        [HubMethodName("DeleteFiles")]
        public async Task DeleteFiles(IEnumerable<string> urls)
        {
            bool isDone = false;
            string error = string.Empty;
            // Only null is rejected. An empty collection is still handed to DeleteMedia and
            // reported as done if no exception is thrown.
            if (urls != null)
            {
                try
                {
                    await Admin.DeleteMedia(urls);
                    isDone = true;
                }
                catch (Exception)
                {
                    isDone = false;
                    error = "connection failed. please connect to internet";
                }
            }
            else
            {
                isDone = false;
                error = "no file selected";
            }
            await Clients.Caller.Delete(isDone, error);
        }
    }
}
