/*
 * Paging request for reactions, filtered by object id given as text.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.Communication.Business.Reactions.Models
{
    public class ReactionQueryModel: PaginationRequest
    {
        public string ObjectId { get; set; }
    }
}
