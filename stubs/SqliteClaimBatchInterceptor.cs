// Stand-in for SQL Server: SQLite cannot run the claim batch of EventDataConnector (a table variable,
// UPDATE TOP with table hints and OUTPUT INTO). This interceptor, added only when EF Core runs on
// SQLite, rewrites that one batch into SQLite's UPDATE ... RETURNING, taking the row count, table, SET
// and WHERE from the batch's own text, and leaves every other command alone.
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace LANBERO.Infrastructure;

public partial class SqliteClaimBatchInterceptor : DbCommandInterceptor
{
    [GeneratedRegex(@"UPDATE\s+TOP\s*\((?<count>\d+)\)\s+(?<table>\w+)\s+WITH\s*\([^)]*\)\s+SET\s+(?<set>.+?)\s+OUTPUT\b.*?\bWHERE\s+(?<where>.+?)\s*COMMIT",
        RegexOptions.Singleline | RegexOptions.IgnoreCase)]
    private static partial Regex ClaimBatch();

    public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData,
        InterceptionResult<DbDataReader> result)
    {
        Rewrite(command);
        return result;
    }

    public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command,
        CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
    {
        Rewrite(command);
        return ValueTask.FromResult(result);
    }

    private static void Rewrite(DbCommand command)
    {
        var match = ClaimBatch().Match(command.CommandText);
        if (!match.Success)
        {
            return;
        }

        var table = match.Groups["table"].Value;
        command.CommandText = $"UPDATE {table} SET {match.Groups["set"].Value} WHERE rowid IN " +
                              $"(SELECT rowid FROM {table} WHERE {match.Groups["where"].Value} LIMIT @claimCount) RETURNING *";
        var count = command.CreateParameter();
        count.ParameterName = "@claimCount";
        count.Value = int.Parse(match.Groups["count"].Value);
        command.Parameters.Add(count);
    }
}
