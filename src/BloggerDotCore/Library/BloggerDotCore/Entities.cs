/*
 * Data shapes of the blog: the Identity user with its profile fields, the stored records (posts,
 * labels, pages, comments, messages, subscribers, placed widgets), flat view rows for display, and
 * plain carriers for templates, files and mail. Stored records get a fresh GUID string id and the
 * local time when constructed, so a new object can be saved without setting either. Label links a
 * post through PostId and its Post navigation, and the public queries read posts through their
 * labels. FileModel.FileType maps a path's extension to a media kind.
 */
using Microsoft.AspNetCore.Identity;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;

namespace LordetixTechnologies.BloggerDotCore
{
    public class UserIdentity : IdentityUser
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Not mapped to a column; AccountService.RegisterUser hands it to UserManager.CreateAsync,
        /// and a null value is sent there as empty text.
        /// </summary>
        [NotMapped]
        public string Password { get; set; }
        /// <summary>
        /// AccountService.VerifyIpAddress compares this with the caller's address by exact string
        /// equality, and VerifyIpAddressCode overwrites it after a valid token.
        /// </summary>
        public string IPAddress { get; set; }
        public byte[] UserImage { get; set; }
        /// <summary>
        /// Role name passed to UserManager.AddToRoleAsync at registration; RegisterUser creates
        /// only Admin, Author and User beforehand.
        /// </summary>
        public string Role { get; set; }
        /// <summary>
        /// Set to local time by RegisterUser; GetUsers orders newest first on it.
        /// </summary>
        public DateTime RegisteredDate { get; set; }
        /// <summary>
        /// Computed and never stored; a null part joins as empty text, so FirstName "Ada" with a
        /// null LastName gives "Ada ". SearchUser matches against it.
        /// </summary>
        [NotMapped]
        public string Names => FirstName + " " + LastName;
    }

    /// <summary>
    /// Outcome of AccountService.Login, which tests the Identity result in this order: success,
    /// locked out, not allowed, needs two-factor, and otherwise failed.
    /// </summary>
    public enum SiginOption
    {
        Valid,
        Lock,
        NotConfirm,
        VerificationRequest,
        Failed
    }

    /// <summary>
    /// ClientTask.ContactUs stores visitor messages as Inbox; ViewMessage carries this value as a
    /// string.
    /// </summary>
    public enum MailStatus
    {
        Inbox,
        Sent,
        Draft
    }

    public class Post
    {
        /// <summary>
        /// A new GUID string per instance; a row read back from the database gets its stored id in
        /// place of this one.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Title { get; set; }
        public string Content { get; set; }
        public string Author { get; set; }
        public bool IsDraft { get; set; }
        /// <summary>
        /// Local time at construction, not UTC; the public lists order by it, newest first.
        /// </summary>
        public DateTime DateTime { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// One row per post and label name; ClientTask builds every post list from these rows with Post
    /// loaded, so a post with two labels appears as two entries.
    /// </summary>
    public class Label
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; }
        public string PostId { get; set; }
        public Post Post { get; set; }
    }

    public class Page
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Title { get; set; }
        public string Content { get; set; }
        public bool IsDraft { get; set; }
        public DateTime DateTime { get; set; } = DateTime.Now;
    }

    public class Comment
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string PostId { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public DateTime DateTime { get; set; } = DateTime.Now;
    }

    public class Message
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string From { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public MailStatus MailStatus { get; set; }
        public DateTime DateTime { get; set; } = DateTime.Now;
    }

    public class Subscriber
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Email { get; set; }
        public DateTime DateTime { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// A widget placed in one position of the site layout.
    /// </summary>
    public class PlacedWidget
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Position { get; set; }
        public string TagName { get; set; }
        public string Name { get; set; }
        public DateTime DateTime { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// Flat display row that pairs a post with one label name; unlike the stored classes it sets no
    /// default id or time.
    /// </summary>
    public class ViewPost
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string Author { get; set; }
        public string Label { get; set; }
        public bool IsDraft { get; set; }
        public DateTime DateTime { get; set; }
    }

    public class ViewPage
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public bool IsDraft { get; set; }
        public DateTime DateTime { get; set; }
    }

    public class ViewComment
    {
        public string Id { get; set; }
        public string PostId { get; set; }
        public string PostTitle { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public DateTime DateTime { get; set; }
    }

    public class ViewMessage
    {
        public string Id { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string MailStatus { get; set; }
        public DateTime DateTime { get; set; }
    }

    public class Template
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string Content { get; set; }
        public DateTime DateTime { get; set; }
    }

    public class Widget
    {
        public string TagName { get; set; }
        public string Name { get; set; }
    }

    public class FileModel
    {
        public string Extension { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Decides by extension alone, ignoring case: "Photo.JPG" gives Image and "a.flac" gives
        /// Audio, while a null path, a path with no extension or an unlisted extension gives
        /// Document.
        /// </summary>
        public static string FileType(string path)
        {
            switch (Path.GetExtension(path ?? "").ToLowerInvariant())
            {
                case ".png": case ".jpg": case ".jpeg": case ".gif": case ".bmp": case ".webp": case ".svg": case ".ico":
                    return "Image";
                case ".mp3": case ".wav": case ".ogg": case ".m4a": case ".aac": case ".flac":
                    return "Audio";
                case ".mp4": case ".webm": case ".avi": case ".mov": case ".mkv":
                    return "Video";
                default:
                    return "Document";
            }
        }
    }

    public class FileMeta
    {
        public string Album { get; set; }
        public string Artist { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string FileType { get; set; }
        public string Poster { get; set; }
    }

    public class Email
    {
        public string To { get; set; }
        public string ToName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsBodyHtml { get; set; }
    }
}
