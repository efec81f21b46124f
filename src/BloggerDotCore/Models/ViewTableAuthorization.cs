/*
 * Decides the ViewTablePolicy requirement from the ViewTableRole value in appsettings.json, which
 * is read from the current directory on each check. The class serves as both the requirement and
 * its handler.
 */
using Microsoft.AspNetCore.Authorization;
using bloggerCore = LordetixTechnologies.BloggerDotCore;
using System.Threading.Tasks;
using System;

namespace BloggerDotCore.Models
{
    public class ViewTableAuthorization : AuthorizationHandler<ViewTableAuthorization>, IAuthorizationRequirement
    {
        public ViewTableAuthorization()
        {
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, ViewTableAuthorization requirement)
        {
            var jsonFilePath = System.IO.Path.Combine(Environment.CurrentDirectory, "appsettings.json");
            var getData = bloggerCore.Configuration.Get<bloggerCore.Settings>("ViewTableRole", jsonFilePath);

            // The value is matched below with ordinal, case-sensitive comparisons, so its spelling
            // must match exactly.
            var permission = getData.Result.ToString();
            var isAuth = context.User.Identity.IsAuthenticated;
            var isAdmin = context.User.IsInRole("Admin");
            var isAuthor = context.User.IsInRole("Author");
            var isUser = context.User.IsInRole("User");
            if (permission.Equals("All"))
            {
                // Both sides together are always true, so All succeeds for everyone and skips the
                // role checks.
                if (isAuth || (!isAuth))
                {
                    context.Succeed(requirement);
                    return Task.CompletedTask;
                }
            }
            // Every other value requires authentication plus the matching role. For example, with
            // Admin configured, a signed-in Author is not admitted and ends in Fail.
            if (permission.Equals("Admin") && isAuth && isAdmin)
            {
                context.Succeed(requirement);
            }
            else if (permission.Equals("Author") && isAuth && isAuthor)
            {
                context.Succeed(requirement);
            }
            else if (permission.Equals("User") && isAuth && isUser)
            {
                context.Succeed(requirement);
            }
            else if (permission.Equals("AdminAuthor") && isAuth && (isAdmin || isAuthor))
            {
                // AdminAuthor lets in a signed-in user holding either Admin or Author.
                context.Succeed(requirement);
            }
            else
            {
                // This branch is reached for unknown values and for users lacking the role, and it
                // fails the whole evaluation.
                context.Fail();
            }
            return Task.CompletedTask;
        }
    }
}
