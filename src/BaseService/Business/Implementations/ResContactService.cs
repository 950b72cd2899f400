/*
 * Exposes listing, lookup, save and delete operations on contact records, each scoped to an
 * application id. Every method passes its arguments unchanged to the injected contact repository
 * and returns that repository's result. The service holds no state besides the repository
 * reference, and it adds no checks or audit stamping of its own.
 */
using GALREVAN.BaseService.Business.Interfaces;
using GALREVAN.ResContacts.Models;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using Microsoft.Extensions.Configuration;

namespace GALREVAN.BaseService.Business.Implementations
{
    public class ResContactService : IResContactService
    {
        private const string CachePrefix = "res-contact-";
        private readonly IResContactRepository _resContactRepository;

        public ResContactService(IResContactRepository resContactRepository)
        {
            _resContactRepository = resContactRepository;
        }

        public virtual async Task<Pagination<ResContactEntity>> GetAllAsync(Guid applicationId, ResContactQueryModel queryModel)
        {
            return await _resContactRepository.GetAllAsync(applicationId, queryModel);
        }

        public virtual async Task<ResContactEntity> FindAsync(Guid applicationId, Guid id)
        {
            return await _resContactRepository.FindAsync(applicationId, id);
        }

        /// <summary>
        /// The actor id goes to the repository as given, and no audit fields are set on the entity
        /// here, unlike the partner service's SaveWithResContactAsync, which stamps contacts before
        /// saving them.
        /// </summary>
        public virtual async Task<ResContactEntity> SaveAsync(Guid applicationId, ResContactEntity resContact, Guid actorId)
        {
            return await _resContactRepository.SaveAsync(applicationId, resContact, actorId);
        }

        public virtual async Task<ResContactEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            return await _resContactRepository.DeleteAsync(applicationId, id, actorId);
        }

        /// <summary>
        /// The ids are not filtered or deduplicated here, so the sequence reaches the repository
        /// exactly as the caller passed it.
        /// </summary>
        public virtual async Task<IEnumerable<ResContactEntity>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds, Guid actorId)
        {
            return await _resContactRepository.DeleteManyAsync(applicationId, deleteIds, actorId);
        }
    }
}
