using LANBERO.Domain.Common;

namespace LANBERO.Application.Common;

/// <summary>
/// Reads and stages changes of one entity type; the unit of work saves them.
/// </summary>
public interface IRepository<T> : IDisposable where T : DomainEntity
{
    /// <summary>
    /// Null when no entity has the id.
    /// </summary>
    Task<T?> SingleAsync(Guid id);

    void Update(T entity);

    Task AddRange(IEnumerable<T> entities);

    void Remove(T entity);
}
