/*
 * Applies a specification to a query in a fixed order: predicate, expression includes then string
 * includes, one ordering, grouping, then Skip and Take, so pages follow the chosen order. It reads
 * none of IncludeList, NoTracking or Filter.
 */
using Microsoft.EntityFrameworkCore;
using LANBERO.Domain.Common;

namespace LANBERO.Application.Common.Specifications;

[Obsolete("This is not used")]
public class SpecificationEvaluator<TEntity> where TEntity : IntegrationEntity
{
    public static IQueryable<TEntity> GetQuery(IQueryable<TEntity> inputQuery,
        ISpecification<TEntity> specification)
    {
        var query = inputQuery;

        if (specification.Criteria != null)
        {
            query = query.Where(specification.Criteria);
        }

        query = specification.Includes
            .Aggregate(query,
                (current, include) => current.Include(include));

        query = specification.IncludeStrings.Aggregate(query, (current, include) => current.Include(include));

        if (specification.OrderBy != null)
        {
            query = query.OrderBy(specification.OrderBy);
        }
        else if (specification.OrderByDescending != null)
        {
            query = query.OrderByDescending(specification.OrderByDescending);
        }

        if (specification.GroupBy != null)
        {
            // Grouping and then flattening with SelectMany gives back a flat IQueryable<TEntity>,
            // so the Skip and Take that follow still count entities.
            query = query.GroupBy(specification.GroupBy).SelectMany(x => x);
        }

        if (specification.IsPagingEnabled)
        {
            query = query.Skip(specification.Skip)
                .Take(specification.Take);
        }

        return query;
    }
}
