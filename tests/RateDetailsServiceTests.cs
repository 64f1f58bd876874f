/*
 * Exercises RateDetailsService over a real RateDetailsRepository, with a new DbContext for each
 * call and no cache, so each assert reads what the database holds. Each test has its own
 * application, object and user ids. Lists are asked for under that application only, so rows from
 * other tests never show up.
 */
using GALREVAN.Communication.Entities;

namespace GALREVAN.Communication.Business.Tests
{
    public class RateDetailsServiceTests
    {
        private readonly Guid _applicationId = Guid.NewGuid();
        private readonly Guid _objectId = Guid.NewGuid();
        private readonly Guid _userId = Guid.NewGuid();

        private static async Task<T> Ratings<T>(Func<RateDetailsService, Task<T>> work)
        {
            using var dbContext = TestDatabase.NewContext();
            return await work(new RateDetailsService(new RateDetailsRepository(dbContext)));
        }

        private Task<RateDetailEntity> Rate(int ratePoint, Guid? objectId = null, Guid? userId = null) =>
            Ratings(s => s.SaveAsync(_applicationId, userId ?? _userId, new RateDetailEntity { ObjectId = objectId ?? _objectId, ObjectType = "post", RatePoint = ratePoint }));

        private async Task<List<int>> List(RateDetailQueryModel queryModel) =>
            (await Ratings(s => s.GetAllAsync(_applicationId, queryModel))).Content.Select(r => r.RatePoint).ToList();

        [Fact]
        public async Task RateAnObjectAndChangeTheRating()
        {
            var changer = Guid.NewGuid();
            var rating = await Rate(4);

            await Ratings(s => s.SaveAsync(_applicationId, changer, new RateDetailEntity { Id = rating.Id, ObjectId = _objectId, ObjectType = "post", RatePoint = 2 }));
            // The same Id saved under another application must leave the rating as it was: 2, with
            // its first application.
            await Ratings(s => s.SaveAsync(Guid.NewGuid(), changer, new RateDetailEntity { Id = rating.Id, ObjectId = _objectId, ObjectType = "post", RatePoint = 5 }));

            var stored = await Ratings(s => s.FindAsync(rating.Id));
            Assert.Equal(2, stored.RatePoint);
            Assert.Equal(_applicationId, stored.ApplicationId);
            Assert.Equal(_userId, stored.CreatedByUserId);
            Assert.Equal(rating.CreatedOnDate, stored.CreatedOnDate, TimeSpan.FromMilliseconds(1));
            Assert.Equal(changer, stored.LastModifiedByUserId);
        }

        [Fact]
        public async Task ListRatings()
        {
            await Rate(4);
            await Rate(2);
            await Rate(5, Guid.NewGuid());

            // With no Sort the later rating, 2, comes before 4; Sort "RatePoint" orders ascending
            // across all the application's objects.
            Assert.Equal(new[] { 2, 4 }, await List(new RateDetailQueryModel { ObjectId = _objectId }));
            Assert.Equal(new[] { 2, 4, 5 }, await List(new RateDetailQueryModel { Sort = "RatePoint" }));
        }

        [Fact]
        public async Task ListRatings_UserObjectIdsAndHourFilters()
        {
            var otherObjectId = Guid.NewGuid();
            var old = await Rate(1);
            await Rate(2, otherObjectId);
            await Rate(3, Guid.NewGuid(), Guid.NewGuid());
            // Writes straight to the table to make the first rating five hours old, in local time
            // like its own stamps, so the Hour filter has something to exclude.
            using (var dbContext = TestDatabase.NewContext())
            {
                (await dbContext.RateDetails.FindAsync(old.Id))!.LastModifiedOnDate = DateTime.Now.AddHours(-5);
                await dbContext.SaveChangesAsync();
            }

            // The third rating was made by another user on another object, so both the user filter
            // and the object-id filter return the first two, newest first.
            Assert.Equal(new[] { 2, 1 }, await List(new RateDetailQueryModel { UserId = _userId }));
            Assert.Equal(new[] { 2, 1 }, await List(new RateDetailQueryModel { ObjectIds = new List<Guid> { _objectId, otherObjectId } }));
            // Hour = 1 keeps only ratings changed within the last hour, dropping the five-hour-old
            // 1; with Hour = -1 all three are expected, so no time limit applies.
            Assert.Equal(new[] { 3, 2 }, await List(new RateDetailQueryModel { Hour = 1 }));
            Assert.Equal(new[] { 3, 2, 1 }, await List(new RateDetailQueryModel { Hour = -1 }));
        }

        [Fact]
        public async Task FindOneRating()
        {
            var rating = await Rate(4);

            Assert.Equal(4, (await Ratings(s => s.FindAsync(rating.Id))).RatePoint);
            Assert.Null(await Ratings(s => s.FindAsync(Guid.NewGuid())));
        }

        [Fact]
        public async Task DeleteARating()
        {
            var rating = await Rate(4);

            await Ratings(s => s.DeleteAsync(rating.Id));

            Assert.Null(await Ratings(s => s.FindAsync(rating.Id)));
            var unknown = await Assert.ThrowsAsync<ArgumentException>(() => Ratings(s => s.DeleteAsync(rating.Id)));
            // The expected message is the repository's constant, not one of the service.
            Assert.Equal(IRateDetailsRepository.Message_NotFound, unknown.Message);
        }
    }
}
