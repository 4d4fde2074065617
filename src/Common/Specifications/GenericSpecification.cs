/*
 * Concrete specification for building queries inline from a predicate, a filter string, both or
 * neither, through the constructors or the static Build overloads.
 */
using System.Linq.Expressions;

namespace LANBERO.Application.Common.Specifications;

public class GenericSpecification<T> : BaseSpecification<T>
{
    /// <summary>
    /// A null filter becomes an empty string here, but the filter-only constructor passes null
    /// through unchanged.
    /// </summary>
    public GenericSpecification(Expression<Func<T, bool>> criteria, string filter = default) : base(criteria,
        filter ?? string.Empty)
    {
    }

    public GenericSpecification(string filter)
        : base(filter)
    {
    }

    public GenericSpecification()
        : base()
    {
    }

    public static GenericSpecification<T> Build(Expression<Func<T, bool>> criteria, string filter = null)
    {
        return new GenericSpecification<T>(criteria, filter);
    }

    public static GenericSpecification<T> Build()
    {
        return new GenericSpecification<T>();
    }

    public static GenericSpecification<T> Build(string filter)
    {
        return new GenericSpecification<T>(filter);
    }
}
