/*
 * Declares storage operations for rate summary entities: save and page within an application, find
 * or delete by id, and look one up by application and object id.
 */
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Common;

namespace GALREVAN.Communication.Business
{
    public interface IRateSumaryEntityRepository
    {
        public const string Message_NotFound = "RateSumaryNotFound";
        Task<RateSummaryEntity> SaveAsync(Guid applicationId, RateSummaryEntity rateSummaryEntity);

        Task<Pagination<RateSummaryEntity>> GetPagedAsync(Guid applicationId, RateSummaryEntityQueryModel queryModel);

        Task<RateSummaryEntity> FindAsync(Guid id);

        Task<RateSummaryEntity> DeleteAsync(Guid id);

        Task<RateSummaryEntity> FindAsyncByObjectId(Guid applicationId, Guid objectId);
    }
}
