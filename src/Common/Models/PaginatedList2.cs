/*
 * One page of query results plus the counts needed for paging controls; CreateAsync runs a count
 * query and then a page query on the same source.
 */
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Application.Common.Models;

public class PaginatedList2<T>
{
    public IReadOnlyCollection<T> Items { get; }
    public int PageNumber { get; }
    public int TotalPages { get; }
    public int TotalCount { get; }

    public PaginatedList2(IReadOnlyCollection<T> items, int count, int pageNumber, int pageSize)
    {
        PageNumber = pageNumber;
        // For example, 25 items with pageSize 10 give 3 pages, and HasNextPage is true on pages 1
        // and 2.
        TotalPages = (int)Math.Ceiling(count / (double)pageSize);
        TotalCount = count;
        Items = items;
    }

    public bool HasPreviousPage => PageNumber > 1;

    public bool HasNextPage => PageNumber < TotalPages;

    public static async Task<PaginatedList2<T>> CreateAsync(IQueryable<T> source, int pageNumber, int pageSize)
    {
        var count = await source.CountAsync();
        // Page numbers start at 1, so page 3 of size 10 skips 20 rows.
        var items = await source.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync();
        return new PaginatedList2<T>(items, count, pageNumber, pageSize);
    }
}
