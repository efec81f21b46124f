/*
 * Drives page management for the admin client. Four write methods create a page or update one as
 * published or draft. The read, unpublish and delete methods send back ViewPage lists. Every write
 * cleans the HTML and turns links that start with the BlogAddress setting into root-relative ones.
 * Every list reply also carries Admin.TotalPageDraft, TotalPublishPage and TotalPage, so the
 * client gets pages and counts in one message. All failures become an error string in the reply,
 * and an empty string means success.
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
    public class PageHub : Hub<IPageHub>
    {
        private readonly IAdmin Admin;
        private IConfiguration Configuration;
        /// <summary>
        /// Read from configuration each time a write method rewrites links.
        /// </summary>
        private string Url => Configuration["BlogAddress"].ToString();
        public PageHub(IAdmin adminTask, IConfiguration configuration)
        {
            Admin = adminTask;
            Configuration = configuration;
        }
        [HubMethodName("Publish")]
        public async Task Publish(string Title, string Content)
        {
            // The flag starts false and becomes true only after the Admin call returns without
            // throwing.
            bool isSaved = false;
            string error = string.Empty;
            // Title and content are both required. If either is empty, a message is sent and
            // nothing is stored.
            if (string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Content))
            {
                isSaved = false;
                error = "please ensure that no field left empty";
            }
            else
            {
                try
                {
                    HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(Content);
                    // RemoveByAttribute is called with data-f-id and pbf before anything is
                    // stored, so the saved content is the rewritten HtmlString rather than the raw
                    // input.
                    htmlDocument.RemoveByAttribute("data-f-id", "pbf");
                    string content = htmlDocument.HtmlString;
                    // Only an address right after a double quote is rewritten, which matches
                    // double-quoted attribute values. If BlogAddress is B ending in a slash and
                    // the HTML holds a quote, then B, then img/a.png, the quote plus B becomes a
                    // quote plus slash, leaving /img/a.png. Single-quoted or unquoted occurrences
                    // are left alone.
                    if (content.Contains("\"" + Url))
                    {
                        content = content.Replace("\"" + Url, "\"/");
                    }
                    // Publish and Save differ only in the Admin method they call: PublishPage
                    // here, SavePage in Save.
                    await Admin.PublishPage(Title, content);
                    isSaved = true;
                }
                catch
                {
                    isSaved = false;
                    error = "connection failed. please check the connection";
                }
            }

            await Clients.Caller.Result(isSaved, error);
        }
        [HubMethodName("Save")]
        public async Task Save(string Title, string Content)
        {
            bool isSaved = false;
            string error = string.Empty;
            if (string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Content))
            {
                isSaved = false;
                error = "please ensure that no field left empty";
            }
            else
            {
                try
                {
                    HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(Content);
                    htmlDocument.RemoveByAttribute("data-f-id", "pbf");
                    string content = htmlDocument.HtmlString;
                    if (content.Contains("\"" + Url))
                    {
                        content = content.Replace("\"" + Url, "\"/");
                    }
                    await Admin.SavePage(Title, content);
                    isSaved = true;
                }
                catch
                {
                    isSaved = false;
                    error = "connection failed. please check the connection";
                }
            }

            await Clients.Caller.Result(isSaved, error);
        }
        [HubMethodName("UpdatePublish")]
        public async Task UpdatePublish(string Pageid, string Title, string Content)
        {
            // Unlike Publish and Save, the flag starts true and is never set after the update.
            // Success therefore just means no validation failure and no exception.
            bool isSaved = true;
            string error = string.Empty;
            // Updates also need the page id, checked together with title and content.
            if (string.IsNullOrEmpty(Pageid) || string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Content))
            {
                isSaved = false;
                error = "please ensure that no field left empty";
            }
            else
            {
                try
                {
                    HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(Content);
                    htmlDocument.RemoveByAttribute("data-f-id", "pbf");
                    string content = htmlDocument.HtmlString;
                    if (content.Contains("\"" + Url))
                    {
                        content = content.Replace("\"" + Url, "\"/");
                    }
                    // The final argument is the only difference from UpdateSave, which passes true
                    // to the same call.
                    await Admin.UpdatePage(Pageid, Title, content, false);
                }
                catch
                {
                    isSaved = false;
                    error = "connection failed. please check the connection";
                }
            }

            await Clients.Caller.Result(isSaved, error);
        }
        [HubMethodName("UpdateSave")]
        public async Task UpdateSave(string Pageid, string Title, string Content)
        {
            bool isSaved = true;
            string error = string.Empty;
            if (string.IsNullOrEmpty(Pageid) || string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Content))
            {
                isSaved = false;
                error = "please ensure that no field left empty";
            }
            else
            {
                try
                {
                    HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(Content);
                    htmlDocument.RemoveByAttribute("data-f-id", "pbf");
                    string content = htmlDocument.HtmlString;
                    if (content.Contains("\"" + Url))
                    {
                        content = content.Replace("\"" + Url, "\"/");
                    }
                    await Admin.UpdatePage(Pageid, Title, content, true);
                }
                catch
                {
                    isSaved = false;
                    error = "connection failed. please check the connection";
                }
            }

            await Clients.Caller.Result(isSaved, error);
        }
        [HubMethodName("GetAllPages")]
        public async Task GetAllPages()
        {
            IEnumerable<ViewPage> viewPages = new List<ViewPage>();
            string error = string.Empty;
            try
            {
                viewPages = await Admin.GetAllPage();
            }
            catch
            {
                error = "connection failed. please connect to internet";
                // A failed fetch sends a null page list, unlike the unpublish and delete methods,
                // which keep an empty list.
                viewPages = null;
            }
            // The three totals are read outside the try block, after the query has run or failed,
            // so they are sent even beside a null page list.
            await Clients.Caller.Pages(viewPages, Admin.TotalPageDraft, Admin.TotalPublishPage, Admin.TotalPage, error);
        }

        [HubMethodName("GetPublishPages")]
        public async Task GetPublishPages()
        {
            IEnumerable<ViewPage> viewPages = new List<ViewPage>();
            string error = string.Empty;
            try
            {
                // GetAllPages, GetPublishPages, GetDraftPages and GetPagesByName differ only in
                // the Admin call; the reply shape is the same.
                viewPages = await Admin.GetPublishPage();
            }
            catch
            {
                error = "connection failed. please connect to internet";
                viewPages = null;
            }
            await Clients.Caller.Pages(viewPages, Admin.TotalPageDraft, Admin.TotalPublishPage, Admin.TotalPage, error);
        }

        [HubMethodName("GetDraftPages")]
        public async Task GetDraftPages()
        {
            IEnumerable<ViewPage> viewPages = new List<ViewPage>();
            string error = string.Empty;
            try
            {
                viewPages = await Admin.GetUnPublishPage();
            }
            catch
            {
                error = "connection failed. please connect to internet";
                viewPages = null;
            }
            await Clients.Caller.Pages(viewPages, Admin.TotalPageDraft, Admin.TotalPublishPage, Admin.TotalPage, error);
        }
        
        [HubMethodName("GetPagesByName")]
        public async Task GetPagesByName(string Name)
        {
            IEnumerable<ViewPage> viewPages = new List<ViewPage>();
            string error = string.Empty;
            try
            {
                // The name is not checked, so a null or empty value goes straight to
                // GetPageByName.
                viewPages = await Admin.GetPageByName(Name);
            }
            catch
            {
                error = "connection failed. please connect to internet";
                viewPages = null;
            }
            await Clients.Caller.Pages(viewPages, Admin.TotalPageDraft, Admin.TotalPublishPage, Admin.TotalPage, error);
        }

        [HubMethodName("UnpublishPages")]
        public async Task UnpublishPages(IEnumerable<string> PageIds)
        {
            bool isDone = false;
            string error = string.Empty;
            IEnumerable<ViewPage> viewPages = new List<ViewPage>();
            try
            {
                // UnPublishPage and DeletePage each have an id-list overload, used by the plural
                // methods, and a single-id overload, used by the singular ones. Both return the
                // page list that is sent back.
                viewPages = await Admin.UnPublishPage(PageIds);
                isDone = true;
            }
            catch
            {
                // On failure the list stays the empty one created above rather than null.
                isDone = false;
                error = "connection field, check the  connection";
            }
            await Clients.Caller.PageResult(isDone, viewPages, Admin.TotalPageDraft, Admin.TotalPublishPage, Admin.TotalPage, error);
        }

        [HubMethodName("UnpublishPage")]
        public async Task UnpublishPage(string PageId)
        {
            bool isDone = false;
            string error = string.Empty;
            IEnumerable<ViewPage> viewPages = new List<ViewPage>();
            try
            {
                viewPages = await Admin.UnPublishPage(PageId);
                isDone = true;
            }
            catch
            {
                isDone = false;
                error = "connection field, check the  connection";
            }
            await Clients.Caller.PageResult(isDone, viewPages, Admin.TotalPageDraft, Admin.TotalPublishPage, Admin.TotalPage, error);
        }

        [HubMethodName("Delete")]
        public async Task Delete(string PageId)
        {
            bool isDone = false;
            string error = string.Empty;
            IEnumerable<ViewPage> viewPages = new List<ViewPage>();
            try
            {
                // The list IAdmin returns after the deletion replaces the empty default, and it
                // goes out with the totals.
                viewPages = await Admin.DeletePage(PageId);
                isDone = true;
            }
            catch
            {
                isDone = false;
                error = "connection field, check the  connection";
            }
            await Clients.Caller.PageResult(isDone, viewPages, Admin.TotalPageDraft, Admin.TotalPublishPage, Admin.TotalPage, error);
        }

        [HubMethodName("DeleteAll")]
        public async Task DeleteAll(IEnumerable<string> PageIds)
        {
            bool isDone = false;
            string error = string.Empty;
            IEnumerable<ViewPage> viewPages = new List<ViewPage>();
            try
            {
                // A null or empty id list is passed to DeletePage unchecked. Whatever it throws is
                // reported with the fixed connection message.
                viewPages = await Admin.DeletePage(PageIds);
                isDone = true;
            }
            catch
            {
                isDone = false;
                error = "connection field, check the  connection";
            }
            await Clients.Caller.PageResult(isDone, viewPages, Admin.TotalPageDraft, Admin.TotalPublishPage, Admin.TotalPage, error);
        }
    }
}
