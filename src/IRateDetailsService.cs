/*
 * Declares service operations on rate detail entities with the same signatures as the rate detail
 * repository: save and page within an application, find and delete by id.
 */
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Common;

namespace GALREVAN.Communication.Business
{ 
    public interface IRateDetailsService
    {
        Task<RateDetailEntity> SaveAsync(Guid applicationId, Guid actorId, RateDetailEntity rateDetailEntity);

        Task<Pagination<RateDetailEntity>> GetAllAsync(Guid applicationId, RateDetailQueryModel queryModel);

        Task<RateDetailEntity> FindAsync(Guid id);

        Task<RateDetailEntity> DeleteAsync(Guid id);
    }
}
