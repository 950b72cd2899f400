/*
 * Declares the asynchronous storage contract for contact records, with reads, saves and deletes
 * each offered for one record and for a batch. Every member takes an application id first, and
 * every write also takes the acting user's id.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;

namespace GALREVAN.BaseService.Business.Interfaces
{
    public interface IResContactRepository
    {
        #region Contants

        /// <summary>
        /// A public const in an interface, so callers read it through the interface name without
        /// needing an implementing instance.
        /// </summary>
        public const string Message_ResContactNotFound = "ResContactNotFound";

        #endregion Contants

        #region FindsAndExist

        Task<Pagination<ResContactEntity>> GetAllAsync(Guid applicationId, ResContactQueryModel queryModel);

        Task<ResContactEntity> FindAsync(Guid applicationId, Guid id);

        #endregion FindsAndExist

        #region SavesAndDeletes

        Task<ResContactEntity> SaveAsync(Guid applicationId, ResContactEntity resContact, Guid actorId);

        Task<IEnumerable<ResContactEntity>> SaveAsync(Guid applicationId, IEnumerable<ResContactEntity> resContacts, Guid actorId);

        Task<ResContactEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);

        /// <summary>
        /// Unlike the partner repository's deletes, both contact deletes here take the acting
        /// user's id, and this batch form accepts any enumerable of ids.
        /// </summary>
        Task<IEnumerable<ResContactEntity>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds, Guid actorId);

        #endregion SavesAndDeletes
    }
}
