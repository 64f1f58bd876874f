/*
 * Declares storage operations for rate detail entities: save with an application and actor id,
 * page within an application, and find or delete by id alone.
 */
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Common;

namespace GALREVAN.Communication.Business
{
    public interface IRateDetailsRepository
    {
        public const string Message_NotFound = "RateDetailNotFound";
        Task<RateDetailEntity> SaveAsync(Guid applicationId, Guid actorId, RateDetailEntity rateDetailEntity);

        Task<Pagination<RateDetailEntity>> GetAllAsync(Guid applicationId, RateDetailQueryModel queryModel);

        Task<RateDetailEntity> FindAsync(Guid id);

        Task<RateDetailEntity> DeleteAsync(Guid id);
    }
}
