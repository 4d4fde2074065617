/*
 * Fetches one page of a query and wraps it with the total row count. The first CreateAsync counts
 * the whole source and then passes that count to the second, which skips and takes the rows.
 */
using Microsoft.EntityFrameworkCore;
using LANBERO.Application.Common.Models;

namespace LANBERO.Shared.Models;

/// <summary>
/// Page of items with the page figures of PaginatedList2; postFetch runs on each fetched item.
/// </summary>
public class PaginatedList<T> : PaginatedList2<T>
{
    public PaginatedList(IReadOnlyCollection<T> items, int count, int pageNumber, int pageSize)
        : base(items, count, pageNumber, pageSize)
    {
    }

    public static async Task<PaginatedList<T>> CreateAsync(IQueryable<T> source, int pageNumber, int pageSize,
        Action<T>? postFetch)
    {
        // The count runs on the unpaged source, so the total covers all pages, not just this one.
        return await CreateAsync(source, await source.CountAsync(), pageNumber, pageSize, postFetch);
    }

    public static async Task<PaginatedList<T>> CreateAsync(IQueryable<T> source, int total, int pageNumber,
        int pageSize, Action<T>? postFetch)
    {
        // Pages count from 1: pageNumber 3 with pageSize 20 skips (3-1)*20 = 40 rows and takes the
        // next 20.
        var items = await source.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync();
        if (postFetch != null)
        {
            items.ForEach(postFetch);
        }

        return new PaginatedList<T>(items, total, pageNumber, pageSize);
    }
}
