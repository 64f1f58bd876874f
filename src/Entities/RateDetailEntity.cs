/*
 * Plain row with no behaviour. The rating service fills its audit fields, and averages recomputed
 * into RateSummaryEntity are taken per ObjectId within an ApplicationId.
 */
namespace GALREVAN.Communication.Entities
{
    /// <summary>
    /// One user's rating of an object of an application.
    /// </summary>
    public class RateDetailEntity
    {
        public Guid Id { get; set; }

        public Guid ApplicationId { get; set; }

        public Guid ObjectId { get; set; }

        public string? ObjectType { get; set; }

        public int RatePoint { get; set; }

        public DateTime CreatedOnDate { get; set; }

        public Guid CreatedByUserId { get; set; }

        public DateTime LastModifiedOnDate { get; set; }

        public Guid? LastModifiedByUserId { get; set; }
    }
}
