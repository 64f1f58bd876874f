/*
 * Stores, reads, updates and deletes comments through the EF Core context, and keeps a cache of
 * single-comment reads in step with those writes. Every query here filters by application id.
 * GetAsync reads through the cache service under a key built from the application and comment ids.
 * SaveAsync, DeleteAsync and DeleteManyAsync write to the database first and only then call
 * InvalidCache, so a failed save throws before the cache is touched. GetAllAsync does not use the
 * cache and pages straight from the database.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Communication.Business.Models;
using GALREVAN.Communication.DB;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Services.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Communication.Business
{
    public class CommentService : ICommentService
    {
        /// <summary>
        /// Shared by the per-comment key and the master key, so both live under the same prefix.
        /// </summary>
        private const string CachePrefix = "Comment-";

        private readonly CommunicationDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public CommentService(CommunicationDbContext dataContext, 
                              ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public virtual async Task<Pagination<Comment>> GetAllAsync(Guid applicationId, CommentQueryModel queryModel)
        {
            // Missing paging values default to page 1 of 20 items. The defaults are written back
            // into the caller's query model, so the .Value reads below cannot fail.
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;

            var query = _dataContext.Comments
                        .Where(q => q.ApplicationId == applicationId);
            // A null or empty ObjectId adds no object filter, so all comments of the application
            // are paged.
            if (queryModel.ObjectId != null && !queryModel.ObjectId.Equals(Guid.Empty))
            {
                query = query.Where(q => q.ObjectId.Equals(queryModel.ObjectId));
            }

            var sortExpress = string.Empty;
            // An absent sort, or the default "-CreatedOnDate", is applied here as newest first and
            // an empty sort string is passed on. Any other sort text goes to GetPagedAsync
            // unchanged for it to apply.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-CreatedOnDate"))
            {
                query = query.OrderByDescending(x => x.CreatedOnDate);
            }
            else
            {
                sortExpress = queryModel.Sort;
            }

            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortExpress);
        }

        /// <summary>
        /// get a specific comment
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual async Task<Comment?> GetAsync(Guid applicationId, Guid id)
        {
            // For application A and comment C the key is "Comment-A-C", the same string
            // InvalidCache removes after a write.
            var cacheKey = BuildCacheKey(applicationId, id);

            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await _dataContext.Comments.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            });
        }

        public virtual async Task<Comment> SaveAsync(Guid userId, Guid applicationId, Comment comment)
        {
            // An empty Id marks a new comment. The service assigns the Id, stamps both dates with
            // one UtcNow value so they match, and sets the owner and application from the
            // arguments.
            if (comment.Id == Guid.Empty)
            {
                var createDate = DateTime.UtcNow;
                comment.Id = Guid.NewGuid();
                comment.CreatedOnDate = createDate;
                comment.LastModifiedOnDate = createDate;
                comment.ApplicationId = applicationId;
                comment.CreatedByUserId = userId;
                await _dataContext.Comments.AddAsync(comment);
            }
            else
            {
                // The stored row is read without tracking so that Update below can attach the
                // caller's instance with the same key; a tracked copy would make Update fail. The
                // lookup includes the application id, so an Id from another application is
                // reported as not found.
                var existing = await _dataContext.Comments.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == comment.Id);
                if (existing == null)
                {
                    throw new ArgumentException(ICommentService.Message_CommentNotFound);
                }

                // Creation fields are taken from the stored row, so an update cannot change who
                // created the comment or when.
                comment.ApplicationId = applicationId;
                comment.CreatedByUserId = existing.CreatedByUserId;
                comment.CreatedOnDate = existing.CreatedOnDate;
                comment.LastModifiedOnDate = DateTime.UtcNow;
                comment.LastModifiedByUserId = userId;
                _dataContext.Comments.Update(comment);
            }

            await _dataContext.SaveChangesAsync();

            InvalidCache(applicationId, comment.Id);

            return comment;
        }

        public virtual async Task<Comment> DeleteAsync(Guid applicationId, Guid id)
        {
            // Loaded with tracking so Remove marks this instance as deleted; the removed entity is
            // returned to the caller.
            var Comment = await _dataContext.Comments.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            if (Comment == null)
            {
                throw new ArgumentException(ICommentService.Message_CommentNotFound);
            }

            _dataContext.Comments.Remove(Comment);
            await _dataContext.SaveChangesAsync();
            InvalidCache(applicationId, Comment.Id);

            return Comment;
        }

        /// <summary>
        /// Deletes many comments
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // All removals share one transaction and one SaveChangesAsync call. A missing id
            // throws before anything is saved, and disposing the uncommitted transaction rolls it
            // back, so either every listed comment is deleted or none are.
            using var transaction = _dataContext.Database.BeginTransaction();
            try
            {
                foreach (var id in deleteIds)
                {
                    var Comment = await _dataContext.Comments.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
                    if (Comment == null)
                    {
                        throw new ArgumentException(ICommentService.Message_CommentNotFound);
                    }

                    _dataContext.Comments.Remove(Comment);
                }

                await _dataContext.SaveChangesAsync();
                transaction.Commit();
                // Cache entries are cleared only after the commit succeeds.
                foreach (var id in deleteIds)
                {
                    InvalidCache(applicationId, id);
                }

                return true;
            }
            catch (System.Exception ex)
            {
                // Every failure, database errors included, is rethrown as an ArgumentException
                // that carries only the original message.
                throw new ArgumentException(ex.Message);
            }
        }

        private void InvalidCache(Guid applicationId, Guid id)
        {
            var bucketCacheKey = BuildCacheKey(applicationId, id);

            var cacheKeyAll = BuildCacheMasterKey();

            _cacheService.Remove(bucketCacheKey);
            _cacheService.Remove(cacheKeyAll);
        }

        private string BuildCacheKey(Guid applicationId, Guid id) => $"{CachePrefix}{applicationId}-{id}";

        private string BuildCacheMasterKey() => $"{CachePrefix}*";
    }
}
