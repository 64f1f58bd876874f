/*
 * Paging request for comments that can be narrowed to one object id.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.Communication.Business.Models
{
    public class CommentQueryModel : PaginationRequest
    {
        public Guid? ObjectId { get; set; }
    }
}
