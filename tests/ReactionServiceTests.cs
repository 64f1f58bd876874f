/*
 * Exercises ReactionService with a new DbContext for each call and one cache per test instance,
 * which lives across those contexts as a host's cache would. Saves take the acting user as a
 * RequestUser: _actor, unless a test names another. xUnit makes a new instance for each test, so
 * ids and cache are new every time and lists see only the test's own reactions.
 */
using GALREVAN.Communication.Business.Reactions;
using GALREVAN.Communication.Business.Reactions.Models;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.Services.Cache;

namespace GALREVAN.Communication.Business.Tests
{
    public class ReactionServiceTests
    {
        private readonly ICacheService _cacheService = new MemoryCacheService();
        private readonly Guid _applicationId = Guid.NewGuid();
        private readonly Guid _objectId = Guid.NewGuid();
        private readonly RequestUser _actor = new RequestUser { UserId = Guid.NewGuid() };

        private async Task<T> Reactions<T>(Func<ReactionService, Task<T>> work)
        {
            using var dbContext = TestDatabase.NewContext();
            return await work(new ReactionService(dbContext, _cacheService));
        }

        private Task<Reaction> React(string type, Guid? objectId = null) =>
            Reactions(s => s.SaveAsync(_applicationId, new Reaction { ObjectId = objectId ?? _objectId, Type = type }, _actor));

        private async Task<List<string?>> List(ReactionQueryModel queryModel) =>
            (await Reactions(s => s.GetAllAsync(_applicationId, queryModel))).Content.Select(r => r.Type).ToList();

        [Fact]
        public async Task ReactToAnObjectAndChangeTheReaction()
        {
            var changer = new RequestUser { UserId = Guid.NewGuid() };
            var reaction = await React("like");

            await Reactions(s => s.SaveAsync(_applicationId, new Reaction { Id = reaction.Id, ObjectId = _objectId, Type = "love" }, changer));

            // Assert.Single shows that the edit changed the reaction in place rather than adding a
            // second one.
            var stored = Assert.Single((await Reactions(s => s.GetAllAsync(_applicationId, new ReactionQueryModel()))).Content);
            Assert.Equal("love", stored.Type);
            Assert.Equal(changer.UserId, stored.LastModifiedByUserId);
            Assert.Equal(_actor.UserId, stored.CreatedByUserId);
            // The creation date survives the edit; the 1 ms tolerance covers PostgreSQL keeping
            // timestamps only to the microsecond.
            Assert.Equal(reaction.CreatedOnDate, stored.CreatedOnDate, TimeSpan.FromMilliseconds(1));
            // An Id that matches no reaction is expected to fail, not to create a reaction.
            var unknown = await Assert.ThrowsAsync<ArgumentException>(() => Reactions(s => s.SaveAsync(_applicationId, new Reaction { Id = Guid.NewGuid() }, changer)));
            Assert.Equal(IReactionService.Message_ReactionNotFound, unknown.Message);
        }

        [Fact]
        public async Task ReadOneReaction()
        {
            var reaction = await React("like");

            Assert.Equal("like", (await Reactions(s => s.GetAsync(_applicationId, reaction.Id))).Type);
            Assert.Null(await Reactions(s => s.GetAsync(_applicationId, Guid.NewGuid())));
        }

        [Fact]
        public async Task ListReactionsPageByPage()
        {
            await React("like");
            await React("angry");
            await React("sad", Guid.NewGuid());

            // ObjectId is a string here. Sort "Type" orders ascending, and the sad reaction on
            // another object is left out.
            Assert.Equal(new[] { "angry", "like" }, await List(new ReactionQueryModel { ObjectId = _objectId.ToString(), Sort = "Type" }));
            // Guid.ToString gives lower-case hex, so an upper-cased id that matches nothing shows
            // the text is compared exactly, case included.
            Assert.Empty(await List(new ReactionQueryModel { ObjectId = _objectId.ToString().ToUpperInvariant() }));
        }

        [Fact]
        public async Task DeleteAReaction()
        {
            var reaction = await React("like");

            await Reactions(s => s.DeleteAsync(_applicationId, reaction.Id));

            Assert.Null(await Reactions(s => s.GetAsync(_applicationId, reaction.Id)));
            var unknown = await Assert.ThrowsAsync<ArgumentException>(() => Reactions(s => s.DeleteAsync(_applicationId, reaction.Id)));
            Assert.Equal(IReactionService.Message_ReactionNotFound, unknown.Message);
        }

        [Fact]
        public async Task DeleteSeveralReactionsAtOnce()
        {
            var first = await React("like");
            var second = await React("sad");
            var kept = await React("kept");

            Assert.True(await Reactions(s => s.DeleteManyAsync(_applicationId, new[] { first.Id, second.Id })));

            Assert.Equal(new[] { "kept" }, await List(new ReactionQueryModel()));
            // With one unknown id the call fails as a whole: the kept reaction, also named, is
            // still listed.
            await Assert.ThrowsAsync<ArgumentException>(() => Reactions(s => s.DeleteManyAsync(_applicationId, new[] { kept.Id, Guid.NewGuid() })));
            Assert.Equal(new[] { "kept" }, await List(new ReactionQueryModel()));
        }

        [Fact]
        public async Task GetAsync_CacheKeepsApplicationsApartAndForgetsDeletedReactions()
        {
            var reaction = await React("like");

            // Another application must get null both before and after the right one has cached the
            // reaction, so the cache does not serve one application's reaction to another.
            Assert.Null(await Reactions(s => s.GetAsync(Guid.NewGuid(), reaction.Id)));
            Assert.Equal("like", (await Reactions(s => s.GetAsync(_applicationId, reaction.Id))).Type);
            Assert.Null(await Reactions(s => s.GetAsync(Guid.NewGuid(), reaction.Id)));
            await Reactions(s => s.DeleteManyAsync(_applicationId, new[] { reaction.Id }));
            // This read would return the reaction if deleting left its cached copy in place.
            Assert.Null(await Reactions(s => s.GetAsync(_applicationId, reaction.Id)));
        }
    }
}
