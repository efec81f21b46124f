/*
 * Supplies the application's data context, passing the configured EF Core options to the Database
 * base class.
 */
using LordetixTechnologies.BloggerDotCore.Data;
using Microsoft.EntityFrameworkCore;

namespace BloggerDotCore.Data
{
    public class ApplicationDataContext : Database
    {
        public ApplicationDataContext(DbContextOptions dbContextOptions) : base(dbContextOptions)
        {
        }
    }
}
