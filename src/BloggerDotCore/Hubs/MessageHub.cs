/*
 * Handles admin mail. Save stores a message and Send dispatches it; both first require every field
 * and run the HTML body through HtmlDocument. The two search methods fetch ViewMessage lists by
 * mail type or by date. Each call ends with exactly one reply to the caller: Result with a flag
 * and message, or Messages with the list and an error text.
 */
using Admin;
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.Extension;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    [Authorize(Policy = "AdminPolicy")]
    public class MessageHub : Hub<IMessagHub>
    {
        private readonly IAdmin Admin;

        public MessageHub(IAdmin adminTask)
        {
            Admin = adminTask;
        }
        [HubMethodName("Save")]
        public async Task Save(string To, string Subject, string Body)
        {
            // The flag starts true, so only the empty-field check or an exception makes it false.
            bool isDone = true;
            string error = string.Empty;
            if (string.IsNullOrEmpty(To) || string.IsNullOrEmpty(Subject) || string.IsNullOrEmpty(Body))
            {
                isDone = false;
                error = "please ensure that no field left empty";
            }
            else
            {
                try
                {
                    // The body is parsed, and RemoveByAttribute is called with data-f-id and pbf.
                    // The resulting HtmlString, not the raw Body, is what gets saved.
                    HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(Body);
                    htmlDocument.RemoveByAttribute("data-f-id", "pbf");
                    await Admin.SaveMessage(To, Subject, htmlDocument.HtmlString);
                }
                catch
                {
                    isDone = false;
                    error = "connection field, check the  connection";
                }
            }
            await Clients.Caller.Result(isDone, error);
        }

        [HubMethodName("Send")]
        public async Task Send(string To, string Subject, string Body, bool SubscribersEnable)
        {
            bool isDone = true;
            string error = string.Empty;
            if (string.IsNullOrEmpty(To) || string.IsNullOrEmpty(Subject) || string.IsNullOrEmpty(Body))
            {
                isDone = false;
                error = "please ensure that no field left empty";
            }
            else
            {
                try
                {
                    HtmlDocument htmlDocument = HtmlDocument.CreateFromHtmlContent(Body);
                    htmlDocument.RemoveByAttribute("data-f-id", "pbf");
                    // SendMessage is waited on synchronously instead of awaited. A failure then
                    // arrives wrapped in an AggregateException, which the bare catch still handles
                    // like any other.
                    Admin.SendMessage(To, Subject, htmlDocument.HtmlString, SubscribersEnable).Wait();
                    isDone = true;
                }
                catch
                {
                    isDone = false;
                    error = "connection field, check the  connection";
                }
            }
            await Clients.Caller.Result(isDone, error);
        }


        [HubMethodName("SearchByLabel")]
        public async Task SearchByLabel(string MailType) 
        {
            IEnumerable<ViewMessage> viewMessages = new List<ViewMessage>();
            string error = string.Empty;
            try
            {
                viewMessages = await Admin.GetMessageByMailType(MailType);
            }
            catch
            {
                error = "connection failed. please connect to internet";
                // A failed search sends a null list with the message, so null rather than empty
                // marks the error case. SearchByDate below behaves the same way.
                viewMessages = null;
            }
            await Clients.Caller.Messages(viewMessages, error);
        }
        [HubMethodName("SearchByDate")]
        public async Task SearchByDate(string Date, string MailType)
        {
            IEnumerable<ViewMessage> viewMessages = new List<ViewMessage>();
            string error = string.Empty;
            try
            {
                viewMessages = await Admin.SearchMessageByDate(Date, MailType);
            }
            catch
            {
                error = "connection failed. please connect to internet";
                viewMessages = null;
            }
            await Clients.Caller.Messages(viewMessages, error);
        }
    }
}
