/*
 * Manages rate summaries and recomputes them from rate details. Most methods forward to the
 * summary repository. UpdateAverageNumber reads details through the rate details repository and
 * writes one summary per rated object back through SaveAsync. Each object costs one detail query,
 * one summary lookup and a separate save, so each summary is committed on its own.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Communication.DB;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Communication.Business
{
    public class RateSummaryEntityService : IRateSummaryEntityService
    {
        private readonly IRateSumaryEntityRepository _rateSumaryEntityRepository;
        private readonly IRateDetailsRepository _rateDetailsRepository;
        public RateSummaryEntityService(IRateSumaryEntityRepository rateSumaryEntityRepository, IRateDetailsRepository rateDetailsRepository)
        {
            _rateSumaryEntityRepository = rateSumaryEntityRepository;
            _rateDetailsRepository = rateDetailsRepository;
        }

        /// <summary>
        /// Delete rate sumary by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<RateSummaryEntity?> DeleteAsync(Guid id)
        {
            return await _rateSumaryEntityRepository.DeleteAsync(id);
        }

        /// <summary>
        /// Find sumray by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<RateSummaryEntity?> FindAsync(Guid id)
        {
            return await _rateSumaryEntityRepository.FindAsync(id);
        }

        /// <summary>
        /// Find async by object id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public async Task<RateSummaryEntity?> FindAsyncByObjectId(Guid applicationId, Guid objectId)
        {
            return await _rateSumaryEntityRepository.FindAsyncByObjectId(applicationId, objectId);
        }

        /// <summary>
        /// Get paged rate sumary entities
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        public async Task<Pagination<RateSummaryEntity>> GetPagedAsync(Guid applicationId, RateSummaryEntityQueryModel queryModel)
        {
            return await _rateSumaryEntityRepository.GetPagedAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Save rate sumary
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="rateSummaryEntity"></param>
        /// <returns></returns>
        public async Task<RateSummaryEntity> SaveAsync(Guid applicationId, RateSummaryEntity rateSummaryEntity)
        {
            return await _rateSumaryEntityRepository.SaveAsync(applicationId, rateSummaryEntity);
        }

        /// <summary>
        /// Find all the rate details
        /// And calculate the averange number by group by objectId
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public async Task<IEnumerable<RateSummaryEntity>?> UpdateAverageNumber(Guid applicationId)
        {
            var response = new List<RateSummaryEntity>();

            // -1 fails the repository's Hour >= 0 check, so no time window applies and details of
            // every age are read. PageSize int.MaxValue puts them all on page 1.
            var allTime = -1;
            var queryModel = new RateDetailQueryModel() { ApplicationId = applicationId, CurrentPage = 1, PageSize = int.MaxValue, Hour = allTime };
            var allRatesDetails = await _rateDetailsRepository.GetAllAsync(applicationId, queryModel);
            if (allRatesDetails.Content.Any())
            {
                
                // Keeps one detail per ObjectId; its ObjectId and ObjectType seed any new summary.
                var distincteRatesDetails = allRatesDetails.Content.DistinctBy(x => x.ObjectId).ToList();
                foreach (var ratedDetail in distincteRatesDetails)
                {
                    // This reload sets no Hour, so again every detail for the object counts.
                    var innerQueryModel = new RateDetailQueryModel() { ApplicationId = applicationId, CurrentPage = 1, PageSize = int.MaxValue, ObjectId = ratedDetail.ObjectId };
                    var ratesDetails = await _rateDetailsRepository.GetAllAsync(applicationId, innerQueryModel);


                    // The average of the object's rate points: points 4, 5 and 3 give 12 / 3 = 4.
                    // The object came from the details just loaded, so its count is at least one
                    // unless rows were removed in between.
                    var averangeNumber = ratesDetails.Content.Sum(x => x.RatePoint) / ratesDetails.Content.Count();
                    var summary = await _rateSumaryEntityRepository.FindAsyncByObjectId(applicationId, ratedDetail.ObjectId);

                    // With no summary yet, a new entity with an empty Id is built. The
                    // repository's SaveAsync treats it as an insert and gives it a fresh id.
                    if (summary == null)
                    {
                        summary = new RateSummaryEntity()
                        {
                            ObjectId = ratedDetail.ObjectId,
                            ObjectType = ratedDetail.ObjectType,
                            AvgPoint = averangeNumber,
                            ApplicationId = applicationId
                        };
                    }
                    else
                    {
                        // For an existing summary only AvgPoint changes. Because the repository
                        // read it untracked with its stored id, SaveAsync takes the update path.
                        summary.AvgPoint = averangeNumber;
                    }
                    var result = await SaveAsync(applicationId, summary);
                    response.Add(result);
                }
            }

            // Empty when the application has no rate details; otherwise holds one saved summary
            // per distinct object.
            return response;

        }
    }

}
