/*
 * Declares the application-scoped contact operations that ResContactService implements. It also
 * holds two message-key constants for a contact that was not found and a contact owned by another
 * user.
 */
using GALREVAN.ResContacts.Models;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseService.Business.Interfaces
{
    public interface IResContactService
    {
        /// <summary>
        /// Interface constants are reached through the interface name, as ResPartnerService does
        /// with IResPartnerService.Message_VatExists.
        /// </summary>
        const string Message_ResContactNotFound = "ResContactNotFound";
        const string Message_ResContactOwnedByOtherUser = "ContactOwnedByOtherUser";

        Task<Pagination<ResContactEntity>> GetAllAsync(Guid applicationId, ResContactQueryModel queryModel);
        Task<ResContactEntity> FindAsync(Guid applicationId, Guid id);
        Task<ResContactEntity> SaveAsync(Guid applicationId, ResContactEntity resContact, Guid actorId);
        Task<ResContactEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);
        Task<IEnumerable<ResContactEntity>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds, Guid actorId);
    }
}
