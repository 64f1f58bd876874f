/*
 * Persists rate detail entities through the EF Core context and builds filtered, sorted pages of
 * them. GetAllAsync combines optional filters into one LinqKit predicate, AND-ing user, object,
 * time-window and object-list conditions onto the application filter before paging. FindAsync
 * reads without tracking, and both DeleteAsync and SaveAsync rely on that: the detached result can
 * be removed, or replaced by another instance with the same key. SaveAsync inserts when the id is
 * unknown or belongs to another application; otherwise it updates while keeping the stored
 * creation fields.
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
    public class RateDetailsRepository : IRateDetailsRepository
    {
        private readonly CommunicationDbContext _dbContext;

        public RateDetailsRepository(CommunicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Deletes a rate detail
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<RateDetailEntity> DeleteAsync(Guid id)
        {
            // FindAsync returns an untracked entity, and Remove attaches it and marks it as
            // deleted. A missing id throws before anything is saved.
            var rateDetail = await FindAsync(id);
            if (rateDetail != null)
            {
                _dbContext.RateDetails.Remove(rateDetail);
            }
            else
            {
                throw new ArgumentException(IRateDetailsRepository.Message_NotFound);
            }

            await _dbContext.SaveChangesAsync();

            return rateDetail;
        }

        /// <summary>
        /// Finds for a rate detail
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<RateDetailEntity?> FindAsync(Guid id)
        {
            return await _dbContext.RateDetails.Where(x => x.Id == id).AsNoTracking().FirstOrDefaultAsync();
        }

        public async Task<Pagination<RateDetailEntity>> GetAllAsync(Guid applicationId, RateDetailQueryModel queryModel)
        {
            // Page 1 of 20 items by default. The defaults are written back into the query model.
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;

            var predicate = PredicateBuilder.New<RateDetailEntity>();
            predicate = predicate.And(x => x.ApplicationId == applicationId);
            if (queryModel.ListTextSearch!=null && queryModel.ListTextSearch.Any())
            {
                var innerPredicate = PredicateBuilder.New<RateDetailEntity>();
                foreach (var listTextSearch in queryModel.ListTextSearch)
                {

                }
                predicate = predicate.And(innerPredicate);
            }
            // A null or empty UserId adds no filter; otherwise only details created by that user
            // match.
            if (queryModel.UserId != null && !queryModel.UserId.Equals(Guid.Empty))
            {
                predicate = predicate.And(x => x.CreatedByUserId == queryModel.UserId);
            }
            if (queryModel.ObjectId != null && !queryModel.ObjectId.Equals(Guid.Empty))
            {
                predicate = predicate.And(x => x.ObjectId == queryModel.ObjectId);
            }
            // Keeps details last modified within the past Hour hours. At 12:00 with Hour = 24, the
            // window runs from 12:00 the day before up to now. A negative Hour, such as the -1
            // used for all-time reads, adds no time condition.
            if(queryModel.Hour != null && queryModel.Hour.Value >= 0)
            {
                DateTime now = DateTime.Now;
                DateTime previousTime = now.AddHours(-queryModel.Hour.Value);
                predicate = predicate.And(x => x.LastModifiedOnDate <= now && x.LastModifiedOnDate >= previousTime);
            }
            if (queryModel.ObjectIds != null && queryModel.ObjectIds.Any())
            {
                // Object ids are OR-ed together and the group is AND-ed with the other filters, so
                // [A, B] keeps only details for A or B. Each iteration's objectId is captured
                // separately by its lambda.
                var innerPredicate = PredicateBuilder.New<RateDetailEntity>();
                foreach(var objectId in queryModel.ObjectIds)
                {
                    innerPredicate = innerPredicate.Or(x => x.ObjectId == objectId);
                }
                predicate = predicate.And(innerPredicate);
            }

            var sortExpress = string.Empty;
            var query = _dbContext.RateDetails.Where(predicate);
            // An absent sort, or "-LastModifiedOnDate", gives newest modification first here with
            // an empty sort string. Any other sort text is left to GetPagedAsync.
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
        /// <param name="actorId"></param>
        /// <param name="rateDetailEntity"></param>
        /// <returns></returns>
        public async Task<RateDetailEntity> SaveAsync(Guid applicationId, Guid actorId, RateDetailEntity rateDetailEntity)
        {
            var rateDetail = await FindAsync(rateDetailEntity.Id);
            // A row is updated only when the id exists and belongs to the same application.
            // Otherwise the entity gets a fresh id and is inserted, so an id from another
            // application never overwrites that row.
            if (rateDetail == null || rateDetail.ApplicationId != applicationId)
            {
                rateDetailEntity.Id = Guid.NewGuid();
                rateDetailEntity.ApplicationId = applicationId;
                // Both stamps use local time from DateTime.Now.
                rateDetailEntity.CreatedOnDate = DateTime.Now;
                rateDetailEntity.CreatedByUserId = actorId;
                rateDetailEntity.LastModifiedOnDate = DateTime.Now;
                rateDetailEntity.LastModifiedByUserId = actorId;
                
                _dbContext.RateDetails.Add(rateDetailEntity);
            }
            else
            {
                rateDetailEntity.ApplicationId = applicationId;
                // Creation fields are kept from the stored row. The AutoMap result, not the
                // caller's instance, receives the modification stamps and is passed to Update.
                rateDetailEntity.CreatedOnDate = rateDetail.CreatedOnDate;
                rateDetailEntity.CreatedByUserId = rateDetail.CreatedByUserId;
                rateDetail = rateDetailEntity.AutoMap<RateDetailEntity, RateDetailEntity>();
                rateDetail.LastModifiedOnDate = DateTime.Now;
                rateDetail.LastModifiedByUserId = actorId;

                _dbContext.RateDetails.Update(rateDetail);
            }
            await _dbContext.SaveChangesAsync();
            return rateDetailEntity;
        }
    }
}
