/*
 * Paging request for rate summaries, with no filters of its own.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.Communication.Business
{
    public class RateSummaryEntityQueryModel : PaginationRequest
    {
    }
}
