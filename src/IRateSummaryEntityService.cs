/*
 * Declares service operations on rate summary entities: the repository's members plus
 * UpdateAverageNumber, which takes only an application id and returns a collection of summaries
 * rather than one entity.
 */
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Common;

namespace GALREVAN.Communication.Business
{
    public interface IRateSummaryEntityService
    {
        Task<RateSummaryEntity> SaveAsync(Guid applicationId, RateSummaryEntity rateSummaryEntity);

        Task<Pagination<RateSummaryEntity>> GetPagedAsync(Guid applicationId, RateSummaryEntityQueryModel queryModel);

        Task<RateSummaryEntity> FindAsync(Guid id);

        Task<RateSummaryEntity> DeleteAsync(Guid id);

        Task<IEnumerable<RateSummaryEntity>> UpdateAverageNumber(Guid applicationId);

        Task<RateSummaryEntity> FindAsyncByObjectId(Guid applicationId, Guid objectId);
    }
}
