/*
 * Exposes rate detail operations by forwarding each call unchanged to the injected repository,
 * which does all querying, stamping and saving. Paging defaults, application scoping and not-found
 * errors therefore all come from the repository; for example, DeleteAsync on an unknown id
 * surfaces the repository's ArgumentException rather than returning null.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Communication.DB;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using System;
using System.Threading.Tasks;

namespace GALREVAN.Communication.Business
{
    public class RateDetailsService : IRateDetailsService
    {
        private readonly IRateDetailsRepository _repository;

        public RateDetailsService(IRateDetailsRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Deletes a rate detail
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<RateDetailEntity?> DeleteAsync(Guid id)
        {
            return await _repository.DeleteAsync(id);
        }

        /// <summary>
        /// Find rate detail
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<RateDetailEntity?> FindAsync(Guid id)
        {
            return await _repository.FindAsync(id);
        }

        public async Task<Pagination<RateDetailEntity>> GetAllAsync(Guid applicationId, RateDetailQueryModel queryModel)
        {
            return await _repository.GetAllAsync(applicationId, queryModel);
        }

        public Task<RateDetailEntity> SaveAsync(Guid applicationId, Guid actorId, RateDetailEntity rateDetailEntity)
        {
            // The repository's task is returned without awaiting it, so its exceptions surface
            // when the caller awaits.
            return _repository.SaveAsync(applicationId, actorId, rateDetailEntity);
        }
    }

}
