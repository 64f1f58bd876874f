/*
 * Exercises RateSummaryEntityService, which reads ratings through RateDetailsRepository and keeps
 * summaries through RateSummaryEntityRepository. Both repositories are built on the same DbContext
 * for each call. Ratings are added with RateDetailsService in a context of their own, so the
 * summary service sees them only once they are saved. Each test uses a new application id, so the
 * lists hold just that test's summaries.
 */
using GALREVAN.Communication.Entities;

namespace GALREVAN.Communication.Business.Tests
{
    public class RateSummaryEntityServiceTests
    {
        private readonly Guid _applicationId = Guid.NewGuid();
        private readonly Guid _objectId = Guid.NewGuid();

        private static async Task<T> Summaries<T>(Func<RateSummaryEntityService, Task<T>> work)
        {
            using var dbContext = TestDatabase.NewContext();
            return await work(new RateSummaryEntityService(new RateSummaryEntityRepository(dbContext), new RateDetailsRepository(dbContext)));
        }

        /// <summary>
        /// Each rating is made by a new user.
        /// </summary>
        private async Task Rate(Guid objectId, int ratePoint)
        {
            using var dbContext = TestDatabase.NewContext();
            await new RateDetailsService(new RateDetailsRepository(dbContext))
                .SaveAsync(_applicationId, Guid.NewGuid(), new RateDetailEntity { ObjectId = objectId, ObjectType = "post", RatePoint = ratePoint });
        }

        private Task<RateSummaryEntity> Save(int avgPoint, Guid? objectId = null) =>
            Summaries(s => s.SaveAsync(_applicationId, new RateSummaryEntity { ObjectId = objectId ?? _objectId, ObjectType = "post", AvgPoint = avgPoint, LastModifiedOnDate = DateTime.UtcNow }));

        private async Task<List<RateSummaryEntity>> List(RateSummaryEntityQueryModel queryModel) =>
            (await Summaries(s => s.GetPagedAsync(_applicationId, queryModel))).Content;

        [Fact]
        public async Task RecomputeTheAverageRatingOfEveryRatedObject()
        {
            var otherObjectId = Guid.NewGuid();
            await Rate(_objectId, 4);
            await Rate(_objectId, 3);
            await Rate(otherObjectId, 5);

            var first = await Summaries(s => s.UpdateAverageNumber(_applicationId));
            // The ratings 4 and 3 average 3.5 and 3 is expected, so the average is cut down to a
            // whole number rather than rounded.
            Assert.Equal(3, first.Single(x => x.ObjectId == _objectId).AvgPoint);
            Assert.Equal(5, first.Single(x => x.ObjectId == otherObjectId).AvgPoint);

            await Rate(_objectId, 1);
            // After a third rating of 1 the object's ratings sum to 8 over 3, about 2.67, giving
            // 2. The count of 2 below shows this second run updates the existing summaries instead
            // of adding more.
            await Summaries(s => s.UpdateAverageNumber(_applicationId));

            var summaries = await List(new RateSummaryEntityQueryModel());
            Assert.Equal(2, summaries.Count);
            Assert.Equal(2, summaries.Single(x => x.ObjectId == _objectId).AvgPoint);
        }

        [Fact]
        public async Task SaveASummary()
        {
            var summary = await Save(3);

            summary.AvgPoint = 4;
            await Summaries(s => s.SaveAsync(_applicationId, summary));
            // A save with the same Id under another application must not change the stored
            // summary, which stays the single one at 4.
            await Summaries(s => s.SaveAsync(Guid.NewGuid(), new RateSummaryEntity { Id = summary.Id, ObjectId = _objectId, AvgPoint = 1 }));

            var stored = Assert.Single(await List(new RateSummaryEntityQueryModel()));
            Assert.Equal(summary.Id, stored.Id);
            Assert.Equal(4, stored.AvgPoint);
        }

        [Fact]
        public async Task ListSummariesPageByPage()
        {
            var first = await Save(3);
            var second = await Save(4, Guid.NewGuid());

            var queryModel = new RateSummaryEntityQueryModel();

            // The default order puts the later summary first; the call also fills in a page size
            // of 20.
            Assert.Equal(new[] { second.Id, first.Id }, (await List(queryModel)).Select(x => x.Id));
            Assert.Equal(20, queryModel.PageSize);
            // Page 2 of size 1 skips the newer summary and returns the first.
            Assert.Equal(first.Id, Assert.Single(await List(new RateSummaryEntityQueryModel { CurrentPage = 2, PageSize = 1 })).Id);
        }

        [Fact]
        public async Task FindASummaryByIdOrByTheObjectItRates()
        {
            var summary = await Save(3);

            Assert.Equal(3, (await Summaries(s => s.FindAsync(summary.Id))).AvgPoint);
            Assert.Equal(summary.Id, (await Summaries(s => s.FindAsyncByObjectId(_applicationId, _objectId))).Id);
            // The lookup by object is scoped to the application, so another application finds
            // nothing.
            Assert.Null(await Summaries(s => s.FindAsyncByObjectId(Guid.NewGuid(), _objectId)));
        }

        [Fact]
        public async Task DeleteASummary()
        {
            var summary = await Save(3);

            await Summaries(s => s.DeleteAsync(summary.Id));

            Assert.Null(await Summaries(s => s.FindAsync(summary.Id)));
            var unknown = await Assert.ThrowsAsync<ArgumentException>(() => Summaries(s => s.DeleteAsync(summary.Id)));
            Assert.Equal(IRateSumaryEntityRepository.Message_NotFound, unknown.Message);
        }
    }
}
