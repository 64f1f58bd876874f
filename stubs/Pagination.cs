// Stand-in for the maker's GALREVAN.Framework (stubs/): only the members this library calls.
namespace GALREVAN.Framework.Common
{
    /// <summary>
    /// One page of a list.
    /// </summary>
    public class Pagination<T>
    {
        public List<T> Content { get; set; } = new List<T>();
    }
}
