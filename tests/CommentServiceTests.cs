/*
 * Exercises CommentService through its public calls, each made with a new DbContext from
 * TestDatabase. Every read therefore comes from the database and not from entities an earlier
 * context still tracks. The cache is one per test instance, so later calls see what earlier ones
 * cached. xUnit builds a new instance for each test, so every test has its own application, object
 * and user ids, which keeps its rows apart from those of other tests in the shared database.
 */
using GALREVAN.Communication.Business.Models;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Services.Cache;

namespace GALREVAN.Communication.Business.Tests
{
    public class CommentServiceTests
    {
        private readonly ICacheService _cacheService = new MemoryCacheService();
        private readonly Guid _applicationId = Guid.NewGuid();
        private readonly Guid _objectId = Guid.NewGuid();
        private readonly Guid _userId = Guid.NewGuid();

        private async Task<T> Comments<T>(Func<CommentService, Task<T>> work)
        {
            using var dbContext = TestDatabase.NewContext();
            return await work(new CommentService(dbContext, _cacheService));
        }

        /// <summary>
        /// Posts a new comment as _userId; without an objectId it goes on the test's own object.
        /// </summary>
        private Task<Comment> Post(string content, Guid? objectId = null) =>
            Comments(s => s.SaveAsync(_userId, _applicationId, new Comment { ObjectId = objectId ?? _objectId, Content = content }));

        private async Task<List<string?>> List(CommentQueryModel queryModel) =>
            (await Comments(s => s.GetAllAsync(_applicationId, queryModel))).Content.Select(c => c.Content).ToList();

        [Fact]
        public async Task PostACommentAndEditIt()
        {
            var editor = Guid.NewGuid();
            var posted = await Post("first");

            await Comments(s => s.SaveAsync(editor, _applicationId, new Comment { Id = posted.Id, ObjectId = _objectId, Content = "edited" }));

            var stored = await Comments(s => s.GetAsync(_applicationId, posted.Id));
            Assert.Equal("edited", stored.Content);
            Assert.Equal(_applicationId, stored.ApplicationId);
            Assert.Equal(_userId, stored.CreatedByUserId);
            // PostgreSQL keeps timestamps to the microsecond while DateTime counts 100 ns ticks,
            // so the read-back date may differ slightly from the one returned on save.
            Assert.Equal(posted.CreatedOnDate, stored.CreatedOnDate, TimeSpan.FromMilliseconds(1));
            Assert.Equal(editor, stored.LastModifiedByUserId);
            // A save whose Id matches no comment is expected to fail rather than insert a new
            // comment.
            var unknown = await Assert.ThrowsAsync<ArgumentException>(() => Comments(s => s.SaveAsync(editor, _applicationId, new Comment { Id = Guid.NewGuid() })));
            Assert.Equal(ICommentService.Message_CommentNotFound, unknown.Message);
        }

        [Fact]
        public async Task ReadOneComment()
        {
            var posted = await Post("hello");

            Assert.Equal("hello", (await Comments(s => s.GetAsync(_applicationId, posted.Id))).Content);
            Assert.Null(await Comments(s => s.GetAsync(_applicationId, Guid.NewGuid())));
        }

        [Fact]
        public async Task ListCommentsPageByPage()
        {
            await Post("older");
            await Post("newer");
            await Post("elsewhere", Guid.NewGuid());
            var queryModel = new CommentQueryModel { ObjectId = _objectId };

            // With no Sort the later post comes first and the comment on another object is left
            // out; the call also writes the default page 1 of size 20 back into queryModel.
            Assert.Equal(new[] { "newer", "older" }, await List(queryModel));
            Assert.Equal(1, queryModel.CurrentPage);
            Assert.Equal(20, queryModel.PageSize);
        }

        [Fact]
        public async Task ListComments_SortAndSecondPage()
        {
            await Post("older");
            await Post("newer");

            Assert.Equal(new[] { "older", "newer" }, await List(new CommentQueryModel { Sort = "CreatedOnDate" }));
            // In the default newest-first order, page 2 of size 1 skips (2 - 1) * 1 = 1 item and
            // returns the older comment.
            Assert.Equal(new[] { "older" }, await List(new CommentQueryModel { CurrentPage = 2, PageSize = 1 }));
        }

        [Fact]
        public async Task DeleteAComment()
        {
            var posted = await Post("bye");

            await Comments(s => s.DeleteAsync(_applicationId, posted.Id));

            Assert.Null(await Comments(s => s.GetAsync(_applicationId, posted.Id)));
            var unknown = await Assert.ThrowsAsync<ArgumentException>(() => Comments(s => s.DeleteAsync(_applicationId, posted.Id)));
            Assert.Equal(ICommentService.Message_CommentNotFound, unknown.Message);
        }

        [Fact]
        public async Task DeleteSeveralCommentsAtOnce()
        {
            var first = await Post("first");
            var second = await Post("second");
            var kept = await Post("kept");

            Assert.True(await Comments(s => s.DeleteManyAsync(_applicationId, new[] { first.Id, second.Id })));

            Assert.Equal(new[] { "kept" }, await List(new CommentQueryModel()));
            // One unknown id makes the whole call fail, and the known id named in the same call is
            // still listed afterwards.
            await Assert.ThrowsAsync<ArgumentException>(() => Comments(s => s.DeleteManyAsync(_applicationId, new[] { kept.Id, Guid.NewGuid() })));
            Assert.Equal(new[] { "kept" }, await List(new CommentQueryModel()));
        }

        [Fact]
        public async Task GetAsync_CacheKeepsApplicationsApartAndForgetsDeletedComments()
        {
            var posted = await Post("mine");

            // Another application must get null both before and after the right application has
            // cached the comment.
            Assert.Null(await Comments(s => s.GetAsync(Guid.NewGuid(), posted.Id)));
            Assert.Equal("mine", (await Comments(s => s.GetAsync(_applicationId, posted.Id))).Content);
            Assert.Null(await Comments(s => s.GetAsync(Guid.NewGuid(), posted.Id)));
            await Comments(s => s.DeleteManyAsync(_applicationId, new[] { posted.Id }));
            // This read would return the deleted comment if its cached copy were kept.
            Assert.Null(await Comments(s => s.GetAsync(_applicationId, posted.Id)));
        }
    }
}
