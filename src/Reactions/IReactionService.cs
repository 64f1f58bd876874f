/*
 * Declares the reaction contract: get, page, save and delete, each scoped to an application id,
 * with saves taking the acting request user.
 */
using GALREVAN.Communication.Business.Reactions.Models;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.Common;

namespace GALREVAN.Communication.Business.Reactions
{
    public interface IReactionService
    {
        /// <summary>
        /// Used as the exception message when a reaction is missing.
        /// </summary>
        public const string Message_ReactionNotFound = "ReactionNotFound";
        Task<Reaction> GetAsync(Guid applicationId, Guid id);
        Task<Pagination<Reaction>> GetAllAsync(Guid applicationId, ReactionQueryModel reaction);
        Task<Reaction> SaveAsync(Guid applicationId, Reaction reaction, RequestUser actor);
        Task<Reaction> DeleteAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Batch delete of the given ids that returns a flag.
        /// </summary>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
