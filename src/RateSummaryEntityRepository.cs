/*
 * Persists per-object rate summaries through the EF Core context. Lookups by id, or by application
 * and object, read without tracking, so SaveAsync and DeleteAsync can attach or replace the entity
 * without a tracking conflict. GetPagedAsync pages one application's summaries, newest
 * modification first by default. SaveAsync inserts under a fresh id when the id is unknown or
 * belongs to another application, and updates otherwise.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Communication.DB;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Communication.Business
{
    public class RateSummaryEntityRepository : IRateSumaryEntityRepository
    {
        private readonly CommunicationDbContext _dbContext;

        public RateSummaryEntityRepository(CommunicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Deletes a rate Summary
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<RateSummaryEntity> DeleteAsync(Guid id)
        {
            // FindAsync returns an untracked entity, and Remove attaches it for deletion. A
            // missing id throws before saving.
            var rateDetail = await FindAsync(id);
            if (rateDetail != null)
            {
                _dbContext.RateSummary.Remove(rateDetail);
            }
            else
            {
                throw new ArgumentException(IRateSumaryEntityRepository.Message_NotFound);
            }

            await _dbContext.SaveChangesAsync();
            return rateDetail;
        }

        /// <summary>
        /// get a specific rate Summary
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<RateSummaryEntity?> FindAsync(Guid id)
        {
            return await _dbContext.RateSummary.Where(x => x.Id == id).AsNoTracking().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Find async by objectId
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public async Task<RateSummaryEntity?> FindAsyncByObjectId(Guid applicationId, Guid objectId)
        {
            // Returns the first summary for this application and object pair, with no ordering
            // applied. UpdateAverageNumber uses the result to choose between insert and update.
            return await _dbContext.RateSummary.Where(x => x.ApplicationId == applicationId && x.ObjectId == objectId).AsNoTracking().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Get paged RateSumaryEntitys
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        public async Task<Pagination<RateSummaryEntity>> GetPagedAsync(Guid applicationId, RateSummaryEntityQueryModel queryModel)
        {
            // Same defaults as the other listings: page 1 of 20 items, written back into the query
            // model.
            queryModel.PageSize ??= 20;
            queryModel.CurrentPage ??= 1;

            var query = _dbContext.RateSummary.Where(q => q.ApplicationId == applicationId);
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                var innerPredicate = PredicateBuilder.New<RateSummaryEntity>();
                foreach (var listTextSearch in queryModel.ListTextSearch)
                {

                }
                query = query.Where(innerPredicate);
            }

            var sortExpress = string.Empty;
            // An absent sort, or "-LastModifiedOnDate", gives newest modification first here. Any
            // other sort text is passed to GetPagedAsync.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderByDescending(x => x.LastModifiedOnDate);
            }
            else
            {
                sortExpress = queryModel.Sort;
            }

            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortExpress);
        }

        /// <summary>
        /// Save or update a field
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="rateSummaryEntity"></param>
        /// <returns></returns>
        public async Task<RateSummaryEntity> SaveAsync(Guid applicationId, RateSummaryEntity rateSummaryEntity)
        {
            var rateSumary = await FindAsync(rateSummaryEntity.Id);
            // An empty Guid, an unknown id or an id owned by another application leads to an
            // insert under a new id. Unlike rate details, no creation or modification stamps are
            // set here.
            if (rateSumary == null || rateSumary.ApplicationId != applicationId)
            {
                rateSummaryEntity.Id = Guid.NewGuid();
                rateSummaryEntity.ApplicationId = applicationId;
                _dbContext.RateSummary.Add(rateSummaryEntity);
            }
            else
            {
                rateSummaryEntity.ApplicationId = applicationId;
                // The AutoMap result is what goes to Update, while the caller's instance is what
                // gets returned.
                rateSumary = rateSummaryEntity.AutoMap<RateSummaryEntity, RateSummaryEntity>();
                _dbContext.RateSummary.Update(rateSumary);
            }
            await _dbContext.SaveChangesAsync();
            return rateSummaryEntity;
        }
    }
}
