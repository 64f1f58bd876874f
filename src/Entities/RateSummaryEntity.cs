namespace GALREVAN.Communication.Entities
{
    /// <summary>
    /// The average rating of one object of an application.
    /// </summary>
    public class RateSummaryEntity
    {
        public Guid Id { get; set; }

        public Guid ApplicationId { get; set; }

        public Guid ObjectId { get; set; }

        public string? ObjectType { get; set; }

        public int AvgPoint { get; set; }

        public DateTime LastModifiedOnDate { get; set; }
    }
}
