/*
 * Defines contact storage operations scoped by an application id. Write methods take the acting
 * user's id, and the save, delete and delete-many methods return the affected entities.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResContact
{
    public interface IResContactRepository
    {
        /// <summary>
        /// Message passed to ArgumentException when a contact id cannot be resolved for the
        /// application.
        /// </summary>
        const string Message_ResContactNotFound = "ResContactNotFound";

        Task<Pagination<ResContactEntity>> GetAllAsync(Guid applicationId, ResContactQueryModel queryModel);
        Task<ResContactEntity> FindAsync(Guid applicationId, Guid id);
        Task<ResContactEntity> SaveAsync(Guid applicationId, ResContactEntity resContact, Guid actorId);
        Task<IEnumerable<ResContactEntity>> SaveAsync(Guid applicationId, IEnumerable<ResContactEntity> resContacts, Guid actorId);
        Task<ResContactEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId);
        Task<IEnumerable<ResContactEntity>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds, Guid actorId);
    }
}
