/*
 * Runs raw SQL on a SQL Server database through a throwaway EF Core context created for each call.
 * The caller's values fill the {0}, {1} placeholders as named parameters @p0, @p1, so the values
 * never enter the statement text. Reader results come back as one dictionary per row, mapping
 * column name to value, with database nulls as null.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LordetixTechnologies.Extension;

namespace LordetixTechnologies.EntityFramework.Interface
{
    public interface IDbContext
    {
        Task ExecuteQuery(string query, IEnumerable<object> values);
        Task<IEnumerable<object>> ExecuteQueryReader(string query, IEnumerable<object> values);
    }
}

namespace LordetixTechnologies.EntityFramework
{
    /// <summary>
    /// Runs a statement on the blog's database. The statement names its values {0}, {1}, ...;
    /// they are passed as parameters.
    /// </summary>
    public class DbContext : Interface.IDbContext
    {
        private readonly string ConnectionString;

        public DbContext(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public async Task ExecuteQuery(string query, IEnumerable<object> values)
        {
            using (var context = Create())
            using (var command = await Command(context, query, values))
            {
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Each row as its column names and values.
        /// </summary>
        public async Task<IEnumerable<object>> ExecuteQueryReader(string query, IEnumerable<object> values)
        {
            var rows = new List<object>();
            using (var context = Create())
            using (var command = await Command(context, query, values))
            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Column names are the keys, so two columns with the same name keep the
                        // later value; DBNull becomes null.
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        private Microsoft.EntityFrameworkCore.DbContext Create()
        {
            // An untyped context on the connection string, built fresh for each call and disposed
            // by the callers' using blocks after the command runs.
            var options = new DbContextOptionsBuilder().UseSqlServer(ConnectionString, null).Options;
            return new Microsoft.EntityFrameworkCore.DbContext(options);
        }

        private static async Task<DbCommand> Command(Microsoft.EntityFrameworkCore.DbContext context, string query, IEnumerable<object> values)
        {
            var connection = context.Database.GetDbConnection();
            await connection.OpenAsync();
            var command = connection.CreateCommand();
            var list = (values ?? Enumerable.Empty<object>()).ToList();
            // Each {i} becomes @pi: "DELETE FROM Posts WHERE Id = {0}" with one value becomes
            // "DELETE FROM Posts WHERE Id = @p0". Literal braces must be doubled as {{ }}, and a
            // placeholder beyond the value count throws FormatException.
            command.CommandText = string.Format(query, list.Select((x, i) => (object)("@p" + i)).ToArray());
            for (int i = 0; i < list.Count; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                // ADO.NET parameters take DBNull.Value, not null, for a database null.
                parameter.Value = Value(list[i]) ?? System.DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>
        /// Values sent by a hub client arrive as JSON elements.
        /// </summary>
        private static object Value(object value)
        {
            // JSON elements are turned into plain values by ToValue; any other value is passed on
            // as given.
            return value is JsonElement element ? element.ToValue() : value;
        }
    }
}
