/*
 * Declares the asynchronous contract for reading, saving, patching and deleting contact records,
 * with each call scoped by an application id. Writes also take the acting RequestUser. Reads
 * return entities or a Pagination page, while the patch calls return response models instead of
 * entities.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResContact
{
    public interface IResContactService
    {
        /// <summary>
        /// These constants can be read as IResContactService.Message_... without an implementation.
        /// The second constant's value differs from its name, so compare against the constant
        /// rather than a typed string.
        /// </summary>
        public const string Message_ResContactNotFound = "ResContactNotFound";
        public const string Message_ResContactOwnedByOtherUser = "ContactOwnedByOtherUser";

        Task<Pagination<ResContactEntity>> GetAllAsync(Guid applicationId, ResContactQueryModel queryModel);
        Task<IEnumerable<ResContactEntity>> GetContactsByRefAsync(Guid applicationId, string reference);
        Task<ResContactEntity> FindAsync(Guid applicationId, Guid id);

        Task<ResContactEntity> SaveAsync(Guid applicationId, ResContactEntity resContact, RequestUser actor);
        Task<ResContactResponseModel> PatchUpdateAsync(Guid applicationId, ResContactPatchUpdateResquestModel model, RequestUser actor);
        Task<IEnumerable<ResContactResponseModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<ResContactPatchUpdateResquestModel> models, RequestUser actor);
        Task<ResContactEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor);
        Task<IEnumerable<ResContactEntity>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds, RequestUser actor);
    }
}
