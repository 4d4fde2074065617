using Microsoft.EntityFrameworkCore;
using LANBERO.Application.Common;
using LANBERO.Domain.Common;

namespace LANBERO.Infrastructure;

/// <summary>
/// Repository over the scope's context; the context belongs to the scope, so Dispose leaves it open.
/// </summary>
public class Repository<T>(DbContext context, bool tracking) : IRepository<T> where T : DomainEntity
{
    private IQueryable<T> Query => tracking ? context.Set<T>() : context.Set<T>().AsNoTracking();

    public Task<T?> SingleAsync(Guid id) => Query.SingleOrDefaultAsync(e => e.Id == id);

    public void Update(T entity) => context.Set<T>().Update(entity);

    public Task AddRange(IEnumerable<T> entities) => context.Set<T>().AddRangeAsync(entities);

    public void Remove(T entity) => context.Set<T>().Remove(entity);

    public void Dispose()
    {
    }
}
