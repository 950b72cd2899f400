/*
 * Declares the business-level contract for partner records, with queries matching the
 * repository's. Writes take a RequestUser, and the contract adds patch and user-id updates, a
 * combined partner-and-contacts save, and availability checks for code, VAT and type-scoped code.
 * Saves and deletes come in single and batch forms that return entities. The message constants are
 * public, so callers can reference them as IResPartnerService.Message_VatExists and so on.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResPartners
{
    public interface IResPartnerService
    {
        public const string Message_ResPartnerNotFound = "ResPartnerNotFound";
        public const string Message_VatExists = "VatExists";
        public const string Message_CodeExists = "CodeExists";

        Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel queryModel);
        Task<Pagination<ResPartnerEntity>> GetAllAsync(List<Guid> applicationIds, ResPartnerQueryModel queryModel);
        Task<IEnumerable<ResPartnerEntity>> ListAllAsync(Guid applicationId, ResPartnerQueryModel queryModel);

        Task<ResPartnerEntity> FindAsync(Guid applicationId, Guid id);
        Task<ResPartnerEntity> FindAsync(Guid id);
        Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string code);
        Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string type, string code);
        Task<ResPartnerEntity> FindByVatAsync(Guid applicationId, string vat);
        Task<ResPartnerEntity> FindByEmailAsync(Guid applicationId, string email);
        Task<IEnumerable<ResPartnerEntity>> FindByUserIdAsync(Guid applicationId, Guid userId);
        Task<IEnumerable<ResPartnerEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> ids);

        Task<ResPartnerEntity> SaveAsync(Guid applicationId, ResPartnerEntity resPartner, RequestUser actor);
        Task<ResPartnerEntity> PatchUpdateAsync(Guid applicationId, Guid respartnerId, ResPartnerPatchRequestModel model, RequestUser actor);
        Task<ResPartnerEntity> UpdateUserIdAsync(Guid applicationId, Guid respartnerId, ResPartnerPatchUserIdRequest model, RequestUser actor);
        /// <summary>
        /// Unlike the other writes in this interface, this one takes the actor as a bare Guid
        /// rather than a RequestUser, and receives the contacts to save alongside the partner.
        /// </summary>
        Task<ResPartnerEntity> SaveWithResContactAsync(
            Guid applicationId,
            ResPartnerEntity resPartner,
            IEnumerable<ResContactEntity> lstResContact,
            Guid actorId);
        Task<IEnumerable<ResPartnerEntity>> SaveAsync(Guid applicationId, IEnumerable<ResPartnerEntity> resPartners, RequestUser actor);
        Task<ResPartnerEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor);
        Task<IEnumerable<ResPartnerEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, RequestUser actor);

        /// <summary>
        /// Each availability check takes a nullable partner id; the overload below it has no
        /// application id.
        /// </summary>
        Task<bool> IsCodeAvailable(Guid applicationId, Guid? resPartnerId, string code);
        Task<bool> IsCodeAvailable(Guid? resPartnerId, string code);
        Task<bool> IsVatAvailable(Guid applicationId, Guid? resPartnerId, string vat);
        /// <summary>
        /// The parameter order here is applicationId, type, resPartnerId, code, which differs from
        /// FindByCodeAsync with type, where no partner id appears.
        /// </summary>
        Task<bool> IsCodeByTypeAvailable(Guid applicationId, string type, Guid? resPartnerId, string code);
    }
}
