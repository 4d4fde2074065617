/*
 * Describes a query as data: a filter predicate, eager-load paths in three forms, ordering,
 * grouping, paging, a no-tracking flag and a free-form Filter string. Subclasses and the extension
 * methods fill it through the protected setters. An evaluator reads the public properties and
 * applies them to an IQueryable. Criteria is fixed at construction and stays null when only a
 * filter string or nothing is given.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace LANBERO.Application.Common.Specifications;

using System.Collections.Generic;

public abstract class BaseSpecification<T> : ISpecification<T>
{
    public List<Expression<Func<T, object>>> Includes { get; } = new();
    public List<string> IncludeStrings { get; } = new();
    public List<Func<IQueryable<T>, IIncludableQueryable<T, object>>> IncludeList { get; } = new();
    /// <summary>
    /// Filter starts as an empty string, but a constructor or SetFilter can still store null.
    /// </summary>
    public string Filter { get; private set; } = string.Empty;

    protected BaseSpecification(Expression<Func<T, bool>> criteria)
    {
        Criteria = criteria;
    }

    protected BaseSpecification(Expression<Func<T, bool>> criteria, string filter)
    {
        Criteria = criteria;
        Filter = filter;
    }

    protected BaseSpecification(string filter)
    {
        Filter = filter;
    }

    protected BaseSpecification()
    {
    }

    public Expression<Func<T, bool>> Criteria { get; }
    public Expression<Func<T, object>>? OrderBy { get; private set; }
    public Expression<Func<T, object>>? OrderByDescending { get; private set; }
    public Expression<Func<T, object>> GroupBy { get; private set; }
    public int Take { get; private set; }
    public int Skip { get; private set; }
    public bool IsPagingEnabled { get; private set; }
    public bool NoTracking { get; private set; }
    /// <summary>
    /// Total is the only setting with a public setter, and nothing in this class reads or sets it.
    /// </summary>
    public int Total { get; set; }

    protected virtual void SetFilter(string filter)
    {
        Filter = filter;
    }

    protected virtual void AddInclude(Expression<Func<T, object>> includeExpression)
    {
        Includes.Add(includeExpression);
    }

    protected internal virtual void AddInclude(string includeString)
    {
        IncludeStrings.Add(includeString);
    }

    protected void AddInclude(Func<IQueryable<T>, IIncludableQueryable<T, object>> include)
    {
        IncludeList.Add(include);
    }

    /// <summary>
    /// Turns a 1-based page into a row offset: page 3 with take 10 gives Skip 20, and page 0 or a
    /// negative page counts as page 1 with Skip 0. Paging also switches on NoTracking.
    /// </summary>
    protected internal virtual void ApplyPaging(int pageNumber, int take)
    {
        pageNumber = pageNumber > 0 ? pageNumber - 1 : 0;
        Skip = pageNumber * take;
        Take = take;
        IsPagingEnabled = true;
        SetNoTracking();
    }

    protected internal virtual void ApplyOrderBy(Expression<Func<T, object>> orderByExpression)
    {
        OrderBy = orderByExpression;
    }

    protected internal virtual void ApplyOrderByDescending(Expression<Func<T, object>> orderByDescendingExpression)
    {
        OrderByDescending = orderByDescendingExpression;
    }

    protected virtual void ApplyGroupBy(Expression<Func<T, object>> groupByExpression)
    {
        GroupBy = groupByExpression;
    }

    public BaseSpecification<T> SetNoTracking()
    {
        NoTracking = true;

        return this;
    }
}
