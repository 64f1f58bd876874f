/*
 * Declares the contract for getting, paging, saving and deleting comments, with every call scoped
 * by an application id; saving also takes the id of the user making the change.
 */
using GALREVAN.Communication.Business.Models;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Common;
using System.Threading.Tasks;

namespace GALREVAN.Communication.Business
{
    public interface ICommentService
    {
        /// <summary>
        /// Message key for when no comment is found.
        /// </summary>
        public const string Message_CommentNotFound = "CommentNotFound";
        Task<Comment> GetAsync(Guid applicationId, Guid id);
        Task<Pagination<Comment>> GetAllAsync(Guid applicationId, CommentQueryModel queryModel);
        Task<Comment> SaveAsync(Guid userId, Guid applicationId, Comment Comment);
        Task<Comment> DeleteAsync(Guid applicationId, Guid id);

        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
