/*
 * Declares the asynchronous storage contract for partner records, with every call taking an
 * application id first. Lookups go by id, by code with or without a type, by VAT number or by
 * linked user id. Saves take the actor's id, while deletes take none.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;

namespace GALREVAN.BaseService.Business.Interfaces
{
    public interface IResPartnerRepository
    {
        #region FindsAndExist

        Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel queryModel);

        Task<ResPartnerEntity> FindAsync(Guid applicationId, Guid id);

        Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string code);

        /// <summary>
        /// Same code lookup as the overload above, with a type value added as a further key.
        /// </summary>
        Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string code, string type);

        Task<ResPartnerEntity> FindByVatAsync(Guid applicationId, string vat);

        Task<ResPartnerEntity> FindByUserIdAsync(Guid applicationId, Guid userId);

        #endregion FindsAndExist

        #region SavesAndDeletes

        Task<ResPartnerEntity> SaveAsync(Guid applicationId, ResPartnerEntity resPartner, Guid actorId);

        Task<IEnumerable<ResPartnerEntity>> SaveAsync(Guid applicationId, IEnumerable<ResPartnerEntity> resPartners, Guid actorId);

        Task<ResPartnerEntity> DeleteAsync(Guid applicationId, Guid id);

        /// <summary>
        /// The batch delete takes an array of ids, whereas the contact repository's batch delete
        /// takes an enumerable of ids and an actor id.
        /// </summary>
        Task<IEnumerable<ResPartnerEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds);

        #endregion SavesAndDeletes
    }
}
