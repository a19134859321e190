/*
 * Holds one page of results together with its paging totals. Create slices an in-memory list, and
 * CreateAsync counts and slices an EF Core query. Both hand the page and the full count to the
 * constructor, which derives TotalPages.
 */
using Microsoft.EntityFrameworkCore;

namespace Titan_Core.Helpers
{
    public class PagedList<T> where T : class
    {
        public List<T> Items { get; set; } = new List<T>();
        public int CurrentPage { get; set; }
        public int TotalPages { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }

        public PagedList() { }

        public PagedList(List<T> items, int count, int pageNumber, int pageSize)
        {
            CurrentPage = pageNumber;
            // Rounds up so that a partial last page counts: 25 items at page size 10 give
            // ceiling(2.5) = 3 pages, and 0 items give 0.
            TotalPages = (int)Math.Ceiling(count / (double)pageSize);
            PageSize = pageSize;
            TotalCount = count;
            Items = items;
        }

        public static PagedList<T> Create(List<T> source, int pageNumber, int pageSize)
        {
            var count = source.Count;
            // Page numbers start at 1: page 3 at size 10 skips 20 items and takes the next 10. A
            // page past the end gives an empty Items list with the full count.
            var items = source.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
            return new PagedList<T>(items, count, pageNumber, pageSize);
        }

        public static async Task<PagedList<T>> CreateAsync<I>(IQueryable<I> source, int pageNumber, int pageSize) where I : class
        {
            var count = await source.CountAsync();
            var items = await source.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync();
            // Each queried item must be a T, or Cast throws while the list is being built.
            return new PagedList<T>(items.Cast<T>().ToList(), count, pageNumber, pageSize);
        }
    }
}
