/*
 * Runs comments, a reaction and ratings against PostgreSQL in order. The schema comes first; then
 * each block opens its own DbContext for one unit of work, while one cache lasts across all
 * blocks. The last block averages the ratings saved by the block before it.
 */
using GALREVAN.Communication.Business;
using GALREVAN.Communication.Business.Models;
using GALREVAN.Communication.Business.Reactions;
using GALREVAN.Communication.DB;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.Services.Cache;
using Microsoft.EntityFrameworkCore;

// Joins the library's classes as a host's API layer does: one cache, a new DbContext for each unit of work.
var connectionString = Environment.GetEnvironmentVariable("COMMUNICATION_DB")
    ?? "Host=localhost;Username=postgres;Password=postgres;Database=communication";
var options = new DbContextOptionsBuilder<CommunicationDbContext>().UseNpgsql(connectionString).Options;
// Created outside the using blocks so that cached entries outlive each DbContext.
var cacheService = new MemoryCacheService();
// New ids on each run keep this run's rows apart from rows that earlier runs left in the same
// database.
var applicationId = Guid.NewGuid();
var userId = Guid.NewGuid();
var objectId = Guid.NewGuid();

using (var dbContext = new CommunicationDbContext(options))
{
    // EnsureCreated builds the tables only where the database has none; it does not alter tables
    // that already exist.
    dbContext.Database.EnsureCreated();
}

using (var dbContext = new CommunicationDbContext(options))
{
    var commentService = new CommentService(dbContext, cacheService);
    await commentService.SaveAsync(userId, applicationId, new Comment { ObjectId = objectId, Content = "First comment" });
    await commentService.SaveAsync(userId, applicationId, new Comment { ObjectId = objectId, Content = "Second comment" });
    var comments = await commentService.GetAllAsync(applicationId, new CommentQueryModel { ObjectId = objectId });
    foreach (var comment in comments.Content)
    {
        Console.WriteLine($"Comment: {comment.Content}");
    }
}

using (var dbContext = new CommunicationDbContext(options))
{
    var reactionService = new ReactionService(dbContext, cacheService);
    // Unlike comments, the acting user goes last as a RequestUser, not first as a Guid.
    var reaction = await reactionService.SaveAsync(applicationId, new Reaction { ObjectId = objectId, Type = "like" }, new RequestUser { UserId = userId });
    Console.WriteLine($"Reaction: {reaction.Type}");
}

using (var dbContext = new CommunicationDbContext(options))
{
    var rateDetailsService = new RateDetailsService(new RateDetailsRepository(dbContext));
    foreach (var ratePoint in new[] { 4, 2 })
    {
        var rating = await rateDetailsService.SaveAsync(applicationId, Guid.NewGuid(), new RateDetailEntity { ObjectId = objectId, ObjectType = "post", RatePoint = ratePoint });
        Console.WriteLine($"Rating: {rating.RatePoint}");
    }
}

using (var dbContext = new CommunicationDbContext(options))
{
    var rateSummaryService = new RateSummaryEntityService(new RateSummaryEntityRepository(dbContext), new RateDetailsRepository(dbContext));
    // The application is new on this run and its only rated object is objectId, so one average is
    // expected: (4 + 2) / 2 = 3.
    foreach (var summary in await rateSummaryService.UpdateAverageNumber(applicationId))
    {
        Console.WriteLine($"Average of {summary.ObjectType} {summary.ObjectId}: {summary.AvgPoint}");
    }
}
