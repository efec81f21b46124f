/*
 * Defines the EF Core context for blog content next to the ASP.NET Core Identity tables for
 * UserIdentity. The constructor calls EnsureCreated at most once per distinct connection string
 * per process, tracked in a static set under a lock, so later contexts skip the check.
 * OnModelCreating ties labels and comments to posts with cascading delete.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace LordetixTechnologies.BloggerDotCore.Data
{
    /// <summary>
    /// The blog's data and the Identity store. The database and its tables are created the first
    /// time a connection string is used in this process.
    /// </summary>
    public class Database : IdentityDbContext<UserIdentity>
    {
        private static readonly HashSet<string> Created = new HashSet<string>();

        public Database(DbContextOptions dbContextOptions) : base(dbContextOptions)
        {
            var connectionString = base.Database.GetConnectionString();
            lock (Created)
            {
                // HashSet.Add returns false for a string already seen, so only the first context
                // for a connection string runs EnsureCreated.
                if (Created.Add(connectionString))
                {
                    base.Database.EnsureCreated();
                }
            }
        }

        public DbSet<Post> Posts { get; set; }
        public DbSet<Label> Labels { get; set; }
        public DbSet<Page> Pages { get; set; }
        public DbSet<Comment> Comments { get; set; }
        public DbSet<Message> Messages { get; set; }
        public DbSet<Subscriber> Subscribers { get; set; }
        public DbSet<PlacedWidget> Widgets { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            builder.Entity<Label>().HasOne(x => x.Post).WithMany().HasForeignKey(x => x.PostId).OnDelete(DeleteBehavior.Cascade);
            // Comment has no Post navigation and links by PostId alone.
            builder.Entity<Comment>().HasOne<Post>().WithMany().HasForeignKey(x => x.PostId).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
