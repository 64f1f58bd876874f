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

        private async Task<T> Comments<T>(Func<CommentService, Task<T>> work)
        {
            using var dbContext = TestDatabase.NewContext();
            return await work(new CommentService(dbContext, _cacheService));
        }

        [Fact]
        public async Task PostACommentAndEditIt()
        {
            var author = Guid.NewGuid();
            var editor = Guid.NewGuid();
            var posted = await Comments(s => s.SaveAsync(author, _applicationId, new Comment { ObjectId = _objectId, Content = "first" }));

            var edited = await Comments(s => s.SaveAsync(editor, _applicationId, new Comment { Id = posted.Id, ObjectId = _objectId, Content = "edited" }));

            var stored = await Comments(s => s.GetAsync(_applicationId, posted.Id));
            Assert.Equal("edited", stored.Content);
            Assert.Equal(_applicationId, stored.ApplicationId);
            Assert.Equal(author, stored.CreatedByUserId);
            Assert.Equal(posted.CreatedOnDate, stored.CreatedOnDate, TimeSpan.FromMilliseconds(1));
            Assert.Equal(editor, stored.LastModifiedByUserId);
            var unknown = await Assert.ThrowsAsync<ArgumentException>(() => Comments(s => s.SaveAsync(editor, _applicationId, new Comment { Id = Guid.NewGuid() })));
            Assert.Equal(ICommentService.Message_CommentNotFound, unknown.Message);
        }
    }
}
