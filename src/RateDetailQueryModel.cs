/*
 * Filters for paging rate details: the rating user, a look-back window in hours, and one or many
 * object ids.
 */
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;

namespace GALREVAN.Communication.Business
{
    public class RateDetailQueryModel : PaginationRequest
    {
        public Guid? UserId { get; set; }

        public int? Hour { get; set; }

        public Guid? ObjectId { get; set; }

        public List<Guid>? ObjectIds { get; set; }
    }
}
