/*
 * Query helpers that turn EF Core queries into lists or paginated lists. The paging overloads add
 * AsNoTracking before handing off to PaginatedList, so the context does not track the returned
 * items. The list helpers either project through AutoMapper first or run an optional callback on
 * each loaded item.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using LANBERO.Shared.Models;

namespace LANBERO.Application.Common.Extensions;

public static class MappingExtensions
{
    public static Task<PaginatedList<TDestination>> PaginatedListAsync<TDestination>(this IQueryable<TDestination> queryable,
        int total, int pageNumber, int pageSize, Action<TDestination> postFetch = null)
        where TDestination : class
    {
        return PaginatedList<TDestination>.CreateAsync(queryable.AsNoTracking(), total, pageNumber, pageSize, postFetch);
    }

    public static Task<PaginatedList<TDestination>> PaginatedListAsync<TDestination>(this IQueryable<TDestination> queryable,
        int pageNumber, int pageSize, Action<TDestination> postFetch = null) where TDestination : class
    {
        return PaginatedList<TDestination>.CreateAsync(queryable.AsNoTracking(), pageNumber, pageSize, postFetch);
    }

    public static Task<List<TDestination>> ProjectToListAsync<TDestination>(this IQueryable queryable,
        IConfigurationProvider configuration) where TDestination : class
    {
        // ProjectTo builds the select from the AutoMapper configuration, so the query reads only
        // the mapped members.
        return queryable.ProjectTo<TDestination>(configuration).AsNoTracking().ToListAsync();
    }

    public static async Task<List<T>> ProjectToListAsync<T>(this IQueryable<T> source, Action<T> postFetch = null)
    {
        // The whole query runs here, and postFetch then sees every row in memory after loading.
        var list = await source.ToListAsync();

        if (postFetch != null)
        {
            list = list.Select(x =>
                {
                    postFetch(x);
                    return x;
                }
            ).ToList();
        }

        return list;
    }
}
