namespace GALREVAN.Communication.Entities
{
    /// <summary>
    /// A comment posted on an object of an application.
    /// </summary>
    public class Comment
    {
        public Guid Id { get; set; }

        public Guid ApplicationId { get; set; }

        public Guid ObjectId { get; set; }

        public string? Content { get; set; }

        public DateTime CreatedOnDate { get; set; }

        public Guid CreatedByUserId { get; set; }

        public DateTime LastModifiedOnDate { get; set; }

        public Guid? LastModifiedByUserId { get; set; }
    }
}
