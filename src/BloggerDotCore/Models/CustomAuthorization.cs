/*
 * Decides the HomePolicy requirement from the AllowAnonymous value in appsettings.json, which is
 * read from the current directory on every check.
 */
using Microsoft.AspNetCore.Authorization;
using System;
using System.Threading.Tasks;

namespace BloggerDotCore.Models
{
    public class CustomAuthorization : AuthorizationHandler<CustomAuthorization>, IAuthorizationRequirement
    {
        public CustomAuthorization()
        {
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, CustomAuthorization requirement)
        {
            var jsonFilePath = System.IO.Path.Combine(Environment.CurrentDirectory, "appsettings.json");
            var getData = LordetixTechnologies.BloggerDotCore.Configuration.Get<LordetixTechnologies.BloggerDotCore.Settings>("AllowAnonymous", jsonFilePath);
            // bool.Parse accepts only true or false, in any letter case, and throws on anything
            // else, so a bad setting surfaces as an exception during authorization.
            var isAllowAnonymous = bool.Parse(getData.Result.ToString());
            var isAuth = context.User.Identity.IsAuthenticated;
            // The three cases reduce to isAllowAnonymous || isAuth. When AllowAnonymous is false
            // and the user is anonymous, nothing is called, so the requirement stays unmet and the
            // policy fails.
            if ((isAllowAnonymous && isAuth) || (isAllowAnonymous && !isAuth) || (!isAllowAnonymous && isAuth))
            {
                context.Succeed(requirement);
            }
            return Task.CompletedTask;
        }
    }
}
