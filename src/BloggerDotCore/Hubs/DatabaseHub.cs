/*
 * Lets an authorized client run a query with bound values against IDbContext, either as a command
 * or through a reader, and get back a small status object. ExecuteQuery and ExecuteQueryReader
 * return that object as the invocation result. The Multiple variants instead push it to the caller
 * and stamp it with the supplied table name, so each reply shows which table it answers.
 */
using LordetixTechnologies.EntityFramework.Interface;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    public class DatabaseHub : Hub<IDatabaseHub>
    {
        private IDbContext DbContext;
        public DatabaseHub(IDbContext dbContext)
        {
            DbContext = dbContext;
        }

        /// <summary>
        /// Authorization is set per method, since the class has no attribute of its own: commands
        /// need ModifyTablePolicy and readers need ViewTablePolicy.
        /// </summary>
        [Authorize(Policy = "ModifyTablePolicy")]
        [HubMethodName("ExecuteQuery")]
        public async Task<Result> ExecuteQuery(string query, IEnumerable<object> values)
        {
            Result result = new();
            // Done starts true and only an exception clears it. Error holds either the text
            // Successfully or the exception message.
            result.Done = true;
            try
            {
                await DbContext.ExecuteQuery(query, values);
                result.Error = "Successfully";
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
                result.Done = false;
            }
            return result;
        }

        [Authorize(Policy = "ViewTablePolicy")]
        [HubMethodName("ExecuteQueryReader")]
        public async Task<Reader> ExecuteQueryReader(string query, IEnumerable<object> values)
        {
            // On failure Result stays null and Error holds the message. On success Error is left
            // null.
            Reader reader = new();
            try
            {
                reader.Result = await DbContext.ExecuteQueryReader(query, values);
            }
            catch (Exception ex)
            {
                reader.Error = ex.Message;
            }
            return reader;
        }


        [Authorize(Policy = "ModifyTablePolicy")]
        [HubMethodName("ExecuteMultipleQuery")]
        public async Task ExecuteMultipleQuery(string query, IEnumerable<object> values, string TableName)
        {
            Result result = new();
            result.Done = true;
            try
            {
                await DbContext.ExecuteQuery(query, values);
                result.Error = "Successfully";
                // TableName is set only after the command succeeds, so a failed reply arrives with
                // a null table name.
                result.TableName = TableName;
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
                result.Done = false;
            }
            await Clients.Caller.Result(result);
        }

        [Authorize(Policy = "ViewTablePolicy")]
        [HubMethodName("ExecuteMultipleQueryReader")]
        public async Task ExecuteMultipleQueryReader(string query, IEnumerable<object> values, string TableName)
        {
            Reader reader = new();
            try
            {
                reader.Result = await DbContext.ExecuteQueryReader(query, values);
                // As with commands, the table name is attached only on success, so a failed reader
                // reply carries just the error.
                reader.TableName = TableName;
            }
            catch (Exception ex)
            {
                reader.Error = ex.Message;
            }
            await Clients.Caller.Reader(reader);
        }
    }
    public class Result
    {
        public string Error { get; set; }
        public bool Done { get; set; }
        public string TableName { get; set; }
    }

    public class Reader
    {
        public IEnumerable<object> Result  { get; set; }
        public string Error { get; set; }
        public string TableName { get; set; }
    }
}
