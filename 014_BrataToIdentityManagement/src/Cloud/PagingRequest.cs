/*
 * Paging query parameters; defaults are page 1 with size 20, and any larger page size, such as 50,
 * is stored as 30.
 */
namespace BrataTo.IdentityManagement.Cloud
{
    public class PagingRequest
    {
        private const int MAX_PAGE_SIZE = 30;
        public int PageNumber { get; set; } = 1;
        private int _pageSize = 20;

        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value > MAX_PAGE_SIZE ? MAX_PAGE_SIZE : value; }
        }

        public bool IncludeAll { get; set; }
    }
}
