/*
 * Declares the business-layer contract for partners, mirroring the partner repository's lookups
 * and deletes. Its plain saves take the authenticated RequestUser instead of a bare actor id. It
 * also adds a partial update from a patch model, setting the linked user id, saving a partner
 * together with its contacts, and a code-availability check. The constants are message keys for a
 * missing partner and for a VAT number or code already in use.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;

namespace GALREVAN.BaseService.Business.Interfaces
{
    public interface IResPartnerService
    {
        #region Contants

        public const string Message_ResPartnerNotFound = "ResPartnerNotFound";

        public const string Message_VatExists = "VatExists";

        public const string Message_CodeExists = "CodeExists";

        #endregion Contants

        #region FindsAndExist

        Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel queryModel);

        Task<ResPartnerEntity> FindAsync(Guid applicationId, Guid id);

        Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string code);

        Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string code, string type);

        Task<ResPartnerEntity> FindByVatAsync(Guid applicationId, string vat);

        Task<ResPartnerEntity> FindByUserIdAsync(Guid applicationId, Guid userId);

        #endregion FindsAndExist

        #region SavesAndDeletes

        Task<ResPartnerEntity> SaveAsync(Guid applicationId, ResPartnerEntity resPartner, RequestUser actor);

        /// <summary>
        /// Takes the partner id and a patch model separately rather than a whole entity, so the
        /// caller supplies only the model's fields.
        /// </summary>
        Task<ResPartnerEntity> PatchUpdateAsync(Guid applicationId, Guid respartnerId, ResPartnerPatchRequestModel model, RequestUser actor);

        /// <summary>
        /// The user id is nullable here, unlike in FindByUserIdAsync, so a null value can be
        /// passed.
        /// </summary>
        Task<ResPartnerEntity> UpdateUserIdAsync(Guid applicationId, Guid respartnerId, Guid? userId, RequestUser actor);

        /// <summary>
        /// Tạo hoặc cập nhật Đối tác kèm với danh sách Liên hệ
        /// </summary>
        Task<ResPartnerEntity> SaveWithResContactAsync(Guid applicationId, ResPartnerEntity resPartner, IEnumerable<ResContactEntity> lstResContact, Guid actorId);

        /// <summary>
        /// The batch save takes a RequestUser, while SaveWithResContactAsync above takes only a
        /// plain actor id.
        /// </summary>
        Task<IEnumerable<ResPartnerEntity>> SaveAsync(Guid applicationId, IEnumerable<ResPartnerEntity> resPartners, RequestUser actor);

        Task<ResPartnerEntity> DeleteAsync(Guid applicationId, Guid id);

        Task<IEnumerable<ResPartnerEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds);

        #endregion SavesAndDeletes

        #region Utilities

        /// <summary>
        /// IsCodeAvailable
        /// </summary>
        /// <returns>True: Nếu code có thể sử dụng, không trùng</returns>
        Task<bool> IsCodeAvailable(Guid applicationId, Guid? resPartnerId, string code);

        #endregion Utilities
    }
}
