// Stand-in for the maker's GALREVAN.Framework (stubs/): only the members this library calls.
namespace GALREVAN.Framework.ApiUtils.Authentication
{
    /// <summary>
    /// The user making a request.
    /// </summary>
    public class RequestUser
    {
        public Guid UserId { get; set; }
    }
}
