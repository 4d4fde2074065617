/*
 * Fluent wrappers over the specification's protected internal setters that can be called from
 * anywhere in this assembly. Each returns the same instance so calls can be chained, and AddPaging
 * also turns on no-tracking.
 */
using System.Linq.Expressions;

namespace LANBERO.Application.Common.Specifications;

public static class BaseSpecificationExtensions
{
    public static BaseSpecification<T> AddPaging<T>(this BaseSpecification<T> specification, int pageNumber, int count)
    {
        specification.ApplyPaging(pageNumber, count);
        return specification;
    }

    public static BaseSpecification<T> AddIncludes<T>(this BaseSpecification<T> specification,
        params string[] includes)
    {
        foreach (var include in includes)
        {
            specification.AddInclude(include);
        }

        return specification;
    }

    /// <summary>
    /// Setting both orders keeps both, and SpecificationEvaluator then applies OrderBy and ignores
    /// OrderByDescending.
    /// </summary>
    public static BaseSpecification<T> AddOrderByDesc<T>(this BaseSpecification<T> specification,
        Expression<Func<T, object>> orderByDescending)
    {
        specification.ApplyOrderByDescending(orderByDescending);
        return specification;
    }

    public static BaseSpecification<T> AddOrderBy<T>(this BaseSpecification<T> specification,
        Expression<Func<T, object>> orderBy)
    {
        specification.ApplyOrderBy(orderBy);
        return specification;
    }
}
