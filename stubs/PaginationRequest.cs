// Stand-in for the maker's GALREVAN.Framework (stubs/): only the members this library calls.
namespace GALREVAN.Framework.Common
{
    /// <summary>
    /// Paging, sorting and search values of a list request.
    /// </summary>
    public class PaginationRequest
    {
        public int? CurrentPage { get; set; }

        public int? PageSize { get; set; }

        /// <summary>
        /// Name of the property to order by; a leading '-' means descending.
        /// </summary>
        public string? Sort { get; set; }

        public List<string>? ListTextSearch { get; set; }

        public Guid? ApplicationId { get; set; }
    }
}
