using LANBERO.Domain.Common;
using LANBERO.Domain.ValueObjects;

namespace LANBERO.Application.Common;

/// <summary>
/// One scope's repositories and their save. A save that fails comes back as a failed result, whose
/// Value is 1010 on a duplicate key.
/// </summary>
public interface IUnitOfWork
{
    /// <summary>
    /// With tracking false, what the repository reads is not tracked.
    /// </summary>
    IRepository<T> GetRepository<T>(bool tracking = true) where T : DomainEntity;

    Task<Result<int>> SaveChangesAsync();

    /// <summary>
    /// Runs the SQL as it is and reads its rows as T.
    /// </summary>
    IQueryable<T> QuerySqlAsync<T>(string sql) where T : class;
}
