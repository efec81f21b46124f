/*
 * Starts the web host with Startup supplying its services and pipeline, IIS integration, and the
 * content root set to the current directory, where the authorization handlers also look for
 * appsettings.json.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using System.IO;

namespace BloggerDotCore
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }
        public static IHostBuilder CreateHostBuilder(string[] args) =>
             Host.CreateDefaultBuilder(args).UseContentRoot(Directory.GetCurrentDirectory()).ConfigureAppConfiguration((hostingContext, configure) =>
             {
                 // Because it is added after the default sources, this copy of appsettings.json
                 // overrides environment variables and command-line values, and optional: false
                 // makes startup fail if the file is missing.
                 configure.AddJsonFile("appsettings.json", optional: false, reloadOnChange: true);
             }).ConfigureWebHostDefaults(webBuilder =>
             {
                 webBuilder.UseStartup<Startup>();
                 webBuilder.UseIIS();

             });
    }
}
