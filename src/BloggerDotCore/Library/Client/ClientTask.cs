/*
 * Serves the public blog from the Database context: published post lists, paging, label and title
 * search, single posts and pages, comments, contact messages and subscriptions, plus switching
 * custom views through the template service. Posts come as Label rows with their Post loaded. The
 * draft filter runs in the database; the caller's predicate runs in memory, then entries are
 * ordered newest first. Each method runs synchronously and returns a finished task.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Data;
using LordetixTechnologies.BloggerDotCore.Interface;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Client
{
    public interface IClient
    {
        Task<IEnumerable<Label>> GetPublishPosts(int count);
        Task<IEnumerable<Page>> GetPublishPages(int count);
        Task<IEnumerable<int>> GetPageNumber(int pageSize, Func<Label, bool> predicate);
        Task<IEnumerable<Label>> NextPost(int index, int pageSize, Func<Label, bool> predicate);
        Task<IEnumerable<Label>> GetPostByLabel(string label, int count);
        Task<IEnumerable<Label>> SearchPost(string title);
        Task<IEnumerable<Label>> SearchPost(string title, string label);
        Task<Label> GetPost(string id);
        Task<Label> GetPost(string label, string id);
        Task<Page> GetPage(string id);
        Task<IEnumerable<Comment>> GetComments(string postId);
        Task PostComment(string name, string content, string postId);
        Task ContactUs(string email, string subject, string message);
        Task Subscribe(string email);
        Task ApplyCustomView(string fileName);
        Task ApplyDordView(string fileName);
    }

    /// <summary>
    /// The public site's work. Only published posts and pages are shown, newest first. Every
    /// method finishes its work before it returns, as HomeController reads what its LoadData
    /// stores without waiting for it.
    /// </summary>
    public class ClientTask : IClient
    {
        private readonly Database Database;
        private readonly ITemplateService TemplateService;

        public ClientTask(Database database, ITemplateService templateService)
        {
            Database = database;
            TemplateService = templateService;
        }

        /// <summary>
        /// AsEnumerable moves the predicate and the ordering into memory, since a Func cannot be
        /// translated to SQL; only the draft test runs in the database, and a post appears once per
        /// label it has.
        /// </summary>
        private List<Label> Posts(Func<Label, bool> predicate)
        {
            return Database.Labels.Include(x => x.Post).Where(x => !x.Post.IsDraft).AsEnumerable()
                .Where(predicate).OrderByDescending(x => x.Post.DateTime).ToList();
        }

        public Task<IEnumerable<Label>> GetPublishPosts(int count)
        {
            // Take after ordering keeps the count newest entries; a count of zero gives an empty
            // list.
            return Task.FromResult<IEnumerable<Label>>(Posts(x => true).Take(count).ToList());
        }

        public Task<IEnumerable<Page>> GetPublishPages(int count)
        {
            return Task.FromResult<IEnumerable<Page>>(Database.Pages.Where(x => !x.IsDraft).AsEnumerable().OrderByDescending(x => x.DateTime).Take(count).ToList());
        }

        /// <summary>
        /// The page numbers 1..n of the posts that match, pageSize posts a page.
        /// </summary>
        public Task<IEnumerable<int>> GetPageNumber(int pageSize, Func<Label, bool> predicate)
        {
            var count = Posts(predicate).Count;
            // Rounds up: 11 posts with pageSize 5 give (11 + 4) / 5 = 3, so pages 1, 2, 3; no
            // posts give an empty range, and pageSize 0 throws DivideByZeroException.
            return Task.FromResult(Enumerable.Range(1, (count + pageSize - 1) / pageSize));
        }

        /// <summary>
        /// The posts of page index (from 1).
        /// </summary>
        public Task<IEnumerable<Label>> NextPost(int index, int pageSize, Func<Label, bool> predicate)
        {
            // Page 1 skips nothing; page 3 with pageSize 5 skips 10 and takes up to 5; a page past
            // the last one gives an empty list.
            return Task.FromResult<IEnumerable<Label>>(Posts(predicate).Skip((index - 1) * pageSize).Take(pageSize).ToList());
        }

        public Task<IEnumerable<Label>> GetPostByLabel(string label, int count)
        {
            return Task.FromResult<IEnumerable<Label>>(Posts(x => x.Name.Equals(label, StringComparison.OrdinalIgnoreCase)).Take(count).ToList());
        }

        public Task<IEnumerable<Label>> SearchPost(string title)
        {
            // Matches title text anywhere, ignoring case, across published posts only.
            return Task.FromResult<IEnumerable<Label>>(Posts(x => x.Post.Title.Contains(title, StringComparison.OrdinalIgnoreCase)));
        }

        public Task<IEnumerable<Label>> SearchPost(string title, string label)
        {
            return Task.FromResult<IEnumerable<Label>>(Posts(x => x.Name.Equals(label, StringComparison.OrdinalIgnoreCase) && x.Post.Title.Contains(title, StringComparison.OrdinalIgnoreCase)));
        }

        public Task<Label> GetPost(string id)
        {
            // First throws InvalidOperationException when no published post has this id, which
            // includes a draft's id.
            return Task.FromResult(Posts(x => x.PostId == id).First());
        }

        /// <summary>
        /// The post is found by its id; the label of its address does not have to match.
        /// </summary>
        public Task<Label> GetPost(string label, string id)
        {
            return GetPost(id);
        }

        public Task<Page> GetPage(string id)
        {
            // Filtered in the database; a draft or unknown id throws from First.
            return Task.FromResult(Database.Pages.First(x => x.Id == id && !x.IsDraft));
        }

        public Task<IEnumerable<Comment>> GetComments(string postId)
        {
            // Only this post's comments, newest first; an unknown post id gives an empty list.
            return Task.FromResult<IEnumerable<Comment>>(Database.Comments.Where(x => x.PostId == postId).AsEnumerable().OrderByDescending(x => x.DateTime).ToList());
        }

        public Task PostComment(string name, string content, string postId)
        {
            Database.Comments.Add(new Comment { PostId = postId, Name = name, Message = content });
            Database.SaveChanges();
            return Task.CompletedTask;
        }

        public Task ContactUs(string email, string subject, string message)
        {
            // Stored as an inbox message from the visitor; To is left unset.
            Database.Messages.Add(new Message { From = email, Subject = subject, Body = message, MailStatus = MailStatus.Inbox });
            Database.SaveChanges();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Keeps the address once.
        /// </summary>
        public Task Subscribe(string email)
        {
            // Text that MailAddress cannot parse throws FormatException before the database is
            // touched.
            if (!MailAddress.TryCreate(email, out _))
            {
                throw new FormatException("not a mail address");
            }
            // A repeated address adds no second row and raises no error.
            if (!Database.Subscribers.Any(x => x.Email == email))
            {
                Database.Subscribers.Add(new Subscriber { Email = email });
                Database.SaveChanges();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the named template file as CustomView.cshtml and waits for the view to reload.
        /// </summary>
        public Task ApplyCustomView(string fileName) => TemplateService.ApplyView(fileName, "CustomView");

        public Task ApplyDordView(string fileName) => TemplateService.ApplyView(fileName, "DordView");
    }
}
