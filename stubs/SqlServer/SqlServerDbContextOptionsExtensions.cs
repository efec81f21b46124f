// Stand-in for SQL Server, which cannot run here: the one member the program calls,
// UseSqlServer, hands on to EF Core's SQLite provider. The connection string keeps only the
// keywords SQLite knows; SQL-Server-only ones such as MultipleActiveResultSets are dropped.
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System;
using System.Data.Common;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerDbContextOptionsExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString, Action<SqliteDbContextOptionsBuilder> sqlServerOptionsAction = null)
        {
            var given = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var sqlite = new SqliteConnectionStringBuilder();
            foreach (string key in given.Keys)
            {
                try
                {
                    sqlite[key] = given[key];
                }
                catch (ArgumentException)
                {
                    // a keyword SQLite does not know
                }
            }
            return optionsBuilder.UseSqlite(sqlite.ConnectionString, sqlServerOptionsAction);
        }
    }
}
