/*
 * Page of results; HasNextPage compares items covered so far with TotalCount, so page 2 of size 20
 * and total 45 gives 40 < 45, true.
 */
namespace BrataTo.IdentityManagement.Cloud
{
    using System.Collections.Generic;
    public class PagingResponse<T>
    {
        public List<T> Data { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
        public bool HasNextPage => PageNumber * PageSize < TotalCount;
    }
}
