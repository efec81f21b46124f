/*
 * Registers what the blog needs and then builds its request pipeline. The services are the SQL
 * Server context, Identity with cookie sign-in, SignalR, a size-limited memory cache, antiforgery,
 * routing options and the authorization policies backed by the handlers in Models. Configure then
 * maps controllers, Razor Pages and the SignalR hubs. ConfigureServices runs before Configure, so
 * every service the middleware and endpoints use is registered by the time the pipeline is built.
 * The connection string and EnableCache come from the IConfiguration passed in, which Program
 * loads from appsettings.json.
 */
using Admin;
using BloggerDotCore.Models;
using Client;
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Interface;
using LordetixTechnologies.BloggerDotCore.Service;
using LordetixTechnologies.EntityFramework.Interface;
using BloggerDotCore.Data;
using BloggerDotCore.Hubs;
using HtmlTagHelper;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Caching.Memory;
using System;
using IConfiguration = Microsoft.Extensions.Configuration.IConfiguration;

namespace BloggerDotCore
{
    public class Startup
    {
        public Startup(IConfiguration configuration, IHostEnvironment hostEnvironment)
        {
            HostEnvironment = hostEnvironment;
            Configuration = configuration;
        }
        public IConfiguration Configuration { get; }
        public IHostEnvironment HostEnvironment { get; set; }
        public void ConfigureServices(IServiceCollection services)
        {
            // The context is transient and its options are scoped, so every resolution, including
            // the one through the Database registration below, creates a new
            // ApplicationDataContext.
            services.AddDbContext<ApplicationDataContext>(option =>
            {
                // Migrations are looked up in the BloggerDotCore assembly, and the connection
                // string comes from the ConnectionString key.
                option.UseSqlServer(Configuration.GetConnectionString("ConnectionString"), b => b.MigrationsAssembly("BloggerDotCore"));
            },
            ServiceLifetime.Transient, ServiceLifetime.Scoped);
            // Code that asks for Database receives an ApplicationDataContext, resolved as a fresh
            // transient instance.
            services.AddTransient<LordetixTechnologies.BloggerDotCore.Data.Database>(option => option.GetService<ApplicationDataContext>());

            services.AddSignalR(option =>  // add signalr
            {
                // Detailed errors return exception messages from hub methods to the calling
                // client.
                option.EnableDetailedErrors = true;
                option.MaximumReceiveMessageSize = 30000000; // the bound Kestrel sets on a request body
                // Lets one client run up to 1023 hub method calls concurrently instead of the
                // default of one.
                option.MaximumParallelInvocationsPerClient = 1023;
            });
            
            services.Configure<CookiePolicyOptions>(option =>
            {
                // Because the consent cookie is marked essential, it may be written before consent
                // is given.
                option.ConsentCookie.IsEssential = true;
                option.ConsentCookie.HttpOnly = true;     
                option.ConsentCookie.SecurePolicy = Microsoft.AspNetCore.Http.CookieSecurePolicy.Always;
                option.ConsentCookie.MaxAge = TimeSpan.FromDays(1);
                option.CheckConsentNeeded = context => true;
                option.MinimumSameSitePolicy = Microsoft.AspNetCore.Http.SameSiteMode.None;
            });

            services.ConfigureApplicationCookie(options =>
            {
                // Cookie settings
                options.Cookie.HttpOnly = true;
                options.LoginPath = "/account/login";
                options.LogoutPath = "/account/logout";
                // Access-denied responses also redirect to the login page, so a signed-in user who
                // lacks a required role lands on login.
                options.AccessDeniedPath = "/account/login";
                // The cookie is reissued when a request arrives after more than half of its
                // lifetime has passed.
                options.SlidingExpiration = true;                
                options.Cookie.SecurePolicy = Microsoft.AspNetCore.Http.CookieSecurePolicy.Always;
                options.ReturnUrlParameter = CookieAuthenticationDefaults.ReturnUrlParameter;
            });

            services.Configure<IdentityOptions>(option =>
            {
                option.Password.RequireDigit = false;
                // Only length is enforced: six characters of any kind, with no character class
                // required.
                option.Password.RequiredLength = 6;
                option.Password.RequiredUniqueChars = 0;
                option.Password.RequireLowercase = false;
                option.Password.RequireUppercase = false;
                option.Password.RequireNonAlphanumeric = false;
                // The allowed set includes the space character, so user names may contain spaces.
                option.User.AllowedUserNameCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._@+  ";
                option.User.RequireUniqueEmail = false;
                // Sign-in is refused until the account's email has been confirmed.
                option.SignIn.RequireConfirmedEmail = true;
                option.Lockout.AllowedForNewUsers = true;
                // Five failed attempts in a row lock the account for 200 seconds.
                option.Lockout.DefaultLockoutTimeSpan = TimeSpan.FromSeconds(200);
                option.Lockout.MaxFailedAccessAttempts = 5;
            });
            services.Configure<DataProtectionTokenProviderOptions>(option =>
            {
                // Tokens from the data-protection provider, such as password reset and email
                // confirmation tokens, stay valid for 24 hours.
                option.TokenLifespan = TimeSpan.FromHours(24);
            });
            services.AddAuthorization(options =>
            {               
                options.AddPolicy("AdminPolicy", policy =>
                {
                    // When several roles are passed, holding any one of them is enough.
                    policy.RequireRole("Admin", "Author");
                    policy.RequireAuthenticatedUser();
                });
                options.AddPolicy("HomePolicy", policy =>
                {
                    // These requirements are their own handlers, so the built-in pass-through
                    // handler evaluates them without any IAuthorizationHandler registration.
                    policy.Requirements.Add(new CustomAuthorization());
                });
                options.AddPolicy("ModifyTablePolicy", policy =>
                {
                    policy.Requirements.Add(new ModifyTableAuthorization());
                });
                options.AddPolicy("ViewTablePolicy", policy =>
                {
                    policy.Requirements.Add(new ViewTableAuthorization());
                });
                options.AddPolicy("CustomPagePolicy", policy =>
                {
                    policy.Requirements.Add(new CustomPageAuthorization());
                });
                options.AddPolicy("DordPagePolicy", policy =>
                {
                    policy.Requirements.Add(new DordPageAuthorization());
                });
            });

            services.AddAntiforgery(option =>
            {
                // Forms and scripts must send the token under these field and header names for the
                // global filter below to accept the request.
                option.FormFieldName = "__NorridexStreamRequestVerificationToken";
                option.HeaderName = "X-CSRF-TOKEN-HEADERNAME";
                option.SuppressXFrameOptionsHeader = false;
                // The later assignment wins, so antiforgery does not add an X-Frame-Options
                // header.
                option.SuppressXFrameOptionsHeader = true;
            });
            services.AddRouting(option =>
            {
                option.AppendTrailingSlash = false;
                // Lowercasing of query strings applies only because LowercaseUrls is also true.
                option.LowercaseQueryStrings = true;
                option.LowercaseUrls = true;
            });
            services.AddMemoryCache(option =>
            {
                // With a SizeLimit set, every cache entry must declare a Size or adding it throws.
                // Entries count against the 1024 limit in whatever units they declare.
                option.SizeLimit = 1024;
                // Expired entries are still not returned when read; the long scan interval only
                // delays their removal from memory.
                option.ExpirationScanFrequency = TimeSpan.FromDays(200);
            });
            services.AddIdentity<UserIdentity, IdentityRole>().AddDefaultTokenProviders().AddEntityFrameworkStores<ApplicationDataContext>();
            // This names Windows as the default scheme. The authenticate, challenge and sign-in
            // defaults that AddIdentity set take precedence over it, so the Identity cookie still
            // handles those.
            services.AddAuthentication("Windows");

            // EnableCache is parsed with bool.Parse each time the service is resolved, so a
            // missing or non-boolean value throws at that point. The service gets its own
            // transient ApplicationDataContext.
            services.AddScoped<LordetixTechnologies.BloggerDotCore.IConfiguration, LordetixTechnologies.BloggerDotCore.Configuration>(option => new LordetixTechnologies.BloggerDotCore.Configuration(option.GetService<ApplicationDataContext>(), option.GetService<IHostEnvironment>(), bool.Parse(Configuration["EnableCache"])));
            services.AddScoped<IMemoryCacheData, MemoryCacheData>();
            services.AddScoped<IAdmin, AdminTask>();
            services.AddScoped<IClient, ClientTask>();
            services.AddScoped<IAccountService, AccountService>();
            services.AddScoped<ITemplateService, TemplateService>();
            services.AddScoped<IWidgetMemoryCache, WidgetMemoryCache>();
            // This second data-access type is built directly from the same connection string and
            // does not share ApplicationDataContext's connection.
            services.AddScoped<IDbContext, LordetixTechnologies.EntityFramework.DbContext>(option =>
            {
                return new LordetixTechnologies.EntityFramework.DbContext(Configuration.GetConnectionString("ConnectionString"));
            });
            services.Configure<ForwardedHeadersOptions>(option =>
            {
                option.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto;
            });
            // The global filter requires a valid antiforgery token on every controller request
            // except GET, HEAD, OPTIONS and TRACE. Runtime compilation lets edited views be
            // recompiled without a rebuild.
            services.AddControllersWithViews(option =>
            {
                option.Filters.Add(new AutoValidateAntiforgeryTokenAttribute());
            }).AddRazorRuntimeCompilation();
            services.AddRazorPages();
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Outside development, unhandled exceptions re-execute the request at /home/error,
                // and HSTS tells browsers to use HTTPS only.
                app.UseExceptionHandler("/home/error");
                app.UseHsts();
            }
            app.UseHttpsRedirection();
            app.UseStaticFiles();
            app.UseRouting();
            app.UseRewriter();
            // Authentication and authorization must sit between UseRouting and UseEndpoints, with
            // authentication first, so that policies see both the signed-in user and the selected
            // endpoint.
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");

                endpoints.MapRazorPages();
                endpoints.MapHub<PostHub>("/posthub");
                endpoints.MapHub<PageHub>("/pagehub");
                endpoints.MapHub<MessageHub>("/messagehub");
                endpoints.MapHub<CommentHub>("/commenthub");
                endpoints.MapHub<ThemesHub>("/themeshub");
                endpoints.MapHub<SettingHub>("/settinghub");
                endpoints.MapHub<MediaHub>("/mediahub");
                // Route matching ignores case, so /accounthub also reaches AccountHub.
                endpoints.MapHub<AccountHub>("/accountHub");
                endpoints.MapHub<DatabaseHub>("/database");
            });
        }
    }
}
