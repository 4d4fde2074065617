/*
 * Gives one scope a single BackendDbContext: every repository it hands out and every raw SQL query
 * share that context. One SaveChangesAsync therefore writes all staged changes together. A
 * DbUpdateException from the save comes back as a failed result instead of being thrown.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using LANBERO.Application.Common;
using LANBERO.Domain.Common;
using LANBERO.Domain.ValueObjects;

namespace LANBERO.Infrastructure;

public class UnitOfWork(BackendDbContext context) : IUnitOfWork
{
    /// <summary>
    /// The failed result's value that ResultExtensions turns into DuplicateItemException.
    /// </summary>
    private const int DuplicateKey = 1010;

    public IRepository<T> GetRepository<T>(bool tracking = true) where T : DomainEntity
    {
        // A new repository is built on each call, and all of them share the same context.
        return new Repository<T>(context, tracking);
    }

    public IQueryable<T> QuerySqlAsync<T>(string sql) where T : class
    {
        return context.Set<T>().FromSqlRaw(sql);
    }

    public async Task<Result<int>> SaveChangesAsync()
    {
        try
        {
            return Result<int>.Success(await context.SaveChangesAsync());
        }
        catch (DbUpdateException ex)
        {
            // The innermost exception carries the provider's error. A SqlException 2601 gives a
            // failure whose value is 1010. Any cause not listed below gives a failure whose value
            // is 0.
            var cause = ex.GetBaseException();
            // SQL Server: 2627 primary key or unique constraint, 2601 unique index. SQLite: 1555
            // primary key, 2067 unique.
            var duplicate = cause is SqlException { Number: 2627 or 2601 }
                            || cause is SqliteException { SqliteExtendedErrorCode: 1555 or 2067 };
            return Result<int>.Failure(cause.Message, duplicate ? DuplicateKey : 0);
        }
    }
}
