/*
 * Declares the storage-facing contract for partner records. It covers paged and unpaged queries;
 * lookups by id, code, type and code, VAT, email or user id; and single and batch saves and
 * deletes. Most members take an application id, but one FindAsync and one FindByCodeAsync overload
 * omit it. Writes identify the actor only by a Guid, and deletes return the removed entities.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResPartners
{
    public interface IResPartnerRepository
    {
        Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel queryModel);
        /// <summary>
        /// This overload takes a list of application ids, so a single query can span several
        /// applications.
        /// </summary>
        Task<Pagination<ResPartnerEntity>> GetAllAsync(List<Guid> applicationIds, ResPartnerQueryModel queryModel);
        Task<IEnumerable<ResPartnerEntity>> ListAllAsync(Guid applicationId, ResPartnerQueryModel queryModel);

        Task<ResPartnerEntity> FindAsync(Guid applicationId, Guid id);
        Task<ResPartnerEntity> FindAsync(Guid id);
        /// <summary>
        /// Differs from the two-argument FindAsync only by the ignoreCache flag; ListByIdsAsync has
        /// the same pairing.
        /// </summary>
        Task<ResPartnerEntity> FindAsync(Guid applicationId, Guid id, bool ignoreCache);
        Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string code);
        Task<ResPartnerEntity> FindByCodeAsync(string code);
        Task<IEnumerable<ResPartnerEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> ids);
        Task<IEnumerable<ResPartnerEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> ids, bool ignoreCache);
        Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string type, string code);
        Task<ResPartnerEntity> FindByVatAsync(Guid applicationId, string vat);
        Task<ResPartnerEntity> FindByEmailAsync(Guid applicationId, string email);
        Task<IEnumerable<ResPartnerEntity>> FindByUserIdAsync(Guid applicationId, Guid userId);
        Task<ResPartnerEntity> SaveAsync(Guid applicationId, ResPartnerEntity resPartner, Guid actorId);
        Task<IEnumerable<ResPartnerEntity>> SaveAsync(Guid applicationId, IEnumerable<ResPartnerEntity> resPartners, Guid actorId);
        Task<ResPartnerEntity> DeleteAsync(Guid applicationId, Guid id);
        Task<IEnumerable<ResPartnerEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds);
    }
}
