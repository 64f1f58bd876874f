/*
 * Implements the reaction contract over the Entity Framework context and a cache service. Single
 * reads go through the cache under a key built from application and id. Every write (save, delete,
 * batch delete) saves to the database first and then removes that key and a master key, so the
 * next read reloads the row. Paged listing never uses the cache. Every query filters by
 * application id, so rows of other applications are never returned.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Communication.Business.Reactions.Models;
using GALREVAN.Communication.DB;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Services.Cache;

namespace GALREVAN.Communication.Business.Reactions
{
    /// <summary>
    /// Stores, pages and deletes reactions scoped to one application, and caches single reactions
    /// by application and id.
    /// </summary>
    public class ReactionService : IReactionService
    {
        /// <summary>
        /// Shared by the per-reaction keys, for example "Reaction-{applicationId}-{id}", and by the
        /// master key.
        /// </summary>
        private const string CachePrefix = "Reaction-";

        private readonly CommunicationDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public ReactionService(CommunicationDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        /// <inheritdoc/>
        public virtual async Task<Pagination<Reaction>> GetAllAsync(Guid applicationId, ReactionQueryModel queryModel)
        {
            // A missing page size becomes 20 and a missing page becomes 1. Both are written back
            // into the query model, which makes the .Value reads below safe.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;

            var query = _dataContext.Reactions.Where(q => q.ApplicationId == applicationId);

            if (!string.IsNullOrWhiteSpace(queryModel.ObjectId))
            {
                // Compares the text form of ObjectId with the filter, so the filter must be in the
                // same format that this conversion produces.
                query = query.Where(q => q.ObjectId.ToString().Equals(queryModel.ObjectId));
            }

            var sort = queryModel.Sort;
            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sort);
        }

        /// <inheritdoc/>
        public virtual async Task<Reaction> GetAsync(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(applicationId, id);
            return await _cacheService.GetOrCreate(cacheKey, async () => await _dataContext.Reactions.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id));
        }

        /// <inheritdoc/>
        public virtual async Task<Reaction> SaveAsync(Guid applicationId, Reaction reaction, RequestUser actor)
        {
            // An empty id means create. The id, timestamps, application and creator are set here,
            // and any values the caller supplied are overwritten.
            if (reaction.Id == Guid.Empty)
            {
                reaction.Id = Guid.NewGuid();
                reaction.CreatedOnDate = DateTime.UtcNow;
                reaction.ApplicationId = applicationId;
                reaction.CreatedByUserId = actor.UserId;
                reaction.LastModifiedOnDate = DateTime.UtcNow;
                await _dataContext.Reactions.AddAsync(reaction);
            }
            else
            {
                // AsNoTracking keeps this copy out of the change tracker. Update below can then
                // attach the caller's instance, which has the same key, without a tracking
                // conflict.
                var existing = await _dataContext.Reactions.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == reaction.Id);
                if (existing == null)
                {
                    throw new ArgumentException(IReactionService.Message_ReactionNotFound);
                }

                reaction.ApplicationId = applicationId;
                // Creation fields are taken from the stored row, so an update can never change who
                // created the reaction or when.
                reaction.CreatedByUserId = existing.CreatedByUserId;
                reaction.CreatedOnDate = existing.CreatedOnDate;
                reaction.LastModifiedOnDate = DateTime.UtcNow;
                reaction.LastModifiedByUserId = actor.UserId;
                _dataContext.Reactions.Update(reaction);
            }

            await _dataContext.SaveChangesAsync();
            // The cache is cleared only after SaveChangesAsync succeeds. If the save throws, the
            // cached entry stays.
            InvalidCache(applicationId, reaction.Id);
            return reaction;
            
        }

        /// <inheritdoc/>
        public virtual async Task<Reaction> DeleteAsync(Guid applicationId, Guid id)
        {
            // This query is tracked because the entity is passed to Remove.
            var Reaction = await _dataContext.Reactions.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            if (Reaction == null)
            {
                throw new ArgumentException(IReactionService.Message_ReactionNotFound);
            }

            _dataContext.Reactions.Remove(Reaction);
            await _dataContext.SaveChangesAsync();
            InvalidCache(applicationId, Reaction.Id);

            return Reaction;
        }

        /// <inheritdoc/>
        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // The transaction makes the batch all-or-nothing: it is disposed without Commit on any
            // exception, and that rolls it back.
            using (var transaction = _dataContext.Database.BeginTransaction())
            {
                try
                {

                    foreach (var id in deleteIds)
                    {
                        var Reaction = await _dataContext.Reactions.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
                        if (Reaction == null)
                        {
                            // One missing id aborts the whole batch before anything is saved. For
                            // example, with ids [a, b] where b does not exist, the call throws at
                            // b and a is not deleted.
                            throw new ArgumentException(IReactionService.Message_ReactionNotFound);
                        }

                        _dataContext.Reactions.Remove(Reaction);
                    }

                    // A single SaveChangesAsync sends every removal at once.
                    await _dataContext.SaveChangesAsync();

                    transaction.Commit();
                    // Cache keys are removed only after the commit has succeeded.
                    foreach (var id in deleteIds)
                    {
                        InvalidCache(applicationId, id);
                    }

                    return true;
                }
                catch (Exception exception)
                {
                    // Any failure, including the not-found case, is rethrown as an
                    // ArgumentException that keeps only the message.
                    throw new ArgumentException(exception.Message);
                }
            }
        }

        /// <summary>
        /// Removes both the key for this reaction and the master key.
        /// </summary>
        private void InvalidCache(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(applicationId, id);
            var cacheMasterKey = BuildCacheMasterKey();
            _cacheService.Remove(cacheKey);
            _cacheService.Remove(cacheMasterKey);
        }

        private string BuildCacheKey(Guid applicationId, Guid id)
        {
            return CachePrefix + applicationId.ToString() + "-" + id.ToString();
        }

        private string BuildCacheMasterKey()
        {
            // The master key is the prefix followed by an asterisk.
            return CachePrefix + "*";
        }
    }
}
