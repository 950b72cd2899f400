/*
 * Manages partner records for an application by handing reads to the partner repository and
 * wrapping writes in interceptor stages, each stage run in ascending Order. A save runs the
 * before-save interceptors and fills in missing ids and application ids. If any record carries
 * another application's id, ids and parent links are rewritten for this application. VAT
 * uniqueness is then checked, the batch is persisted, and the after-saved interceptors receive
 * what the repository returned. Partial updates and user-link updates load the stored partner,
 * change it, and go through the same save path, while deletes feed the removed records to the
 * after-deleted interceptors. A separate creation path stores a partner and its contacts straight
 * through the two repositories without any interceptor.
 */
using LinqKit;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GALREVAN.BaseContact.Business.ResPartners.Interceptors;
using GALREVAN.BaseContact.Business.ResContact;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB;
using GALREVAN.ResContacts.Models;

namespace GALREVAN.BaseContact.Business.ResPartners
{
    /// <summary>
    /// Every public method is virtual, so a subclass can replace one step, such as the VAT check or
    /// the remapping, without touching the rest of the pipeline.
    /// </summary>
    public class ResPartnerService : IResPartnerService
    {
        private readonly IResPartnerRepository _resPartnerRepository;
        private readonly IResContactRepository _resContactRepository;
        /// <summary>
        /// Each interceptor collection is sorted by Order on every use, so registration order does
        /// not matter. An empty collection simply skips that stage.
        /// </summary>
        private readonly IEnumerable<IRespartnerBeforeSaveInterceptor> _respartnerBeforeSaveInterceptors;
        private readonly IEnumerable<IRespartnerAfterSavedInterceptor> _respartnerAfterSavedInterceptors;
        private readonly IEnumerable<IRespartnerAfterDeletedInterceptor> _respartnerAfterDeletedInterceptors;

        protected readonly ILogger<ResPartnerService> Logger;

        /// <summary>
        /// The interceptor collections are stored as given and are enumerated lazily on each save
        /// or delete.
        /// </summary>
        public ResPartnerService(IResPartnerRepository resPartnerRepository, IEnumerable<IRespartnerBeforeSaveInterceptor> respartnerBeforeSaveInterceptors, IEnumerable<IRespartnerAfterSavedInterceptor> respartnerAfterSavedInterceptors, IResContactRepository resContactRepository, IEnumerable<IRespartnerAfterDeletedInterceptor> respartnerAfterDeletedInterceptors, ILogger<ResPartnerService> logger)
        {
            _resPartnerRepository = resPartnerRepository;
            _resContactRepository = resContactRepository;
            _respartnerAfterSavedInterceptors = respartnerAfterSavedInterceptors;
            _respartnerBeforeSaveInterceptors = respartnerBeforeSaveInterceptors;
            _respartnerAfterDeletedInterceptors = respartnerAfterDeletedInterceptors;
            Logger = logger;
        }

        public virtual async Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel? queryModel)
        {
            return await _resPartnerRepository.GetAllAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Takes several application ids at once. All filtering and paging are left to the
        /// repository overload that accepts the list.
        /// </summary>
        public virtual async Task<Pagination<ResPartnerEntity>> GetAllAsync(List<Guid> applicationIds, ResPartnerQueryModel? queryModel)
        {
            return await _resPartnerRepository.GetAllAsync(applicationIds, queryModel);
        }

        public virtual Task<IEnumerable<ResPartnerEntity>> ListAllAsync(Guid applicationId, ResPartnerQueryModel? queryModel)
        {
            return _resPartnerRepository.ListAllAsync(applicationId, queryModel);
        }

        public virtual async Task<ResPartnerEntity?> FindAsync(Guid applicationId, Guid id)
        {
            return await _resPartnerRepository.FindAsync(applicationId, id);
        }

        public virtual async Task<ResPartnerEntity?> FindAsync(Guid id)
        {
            return await _resPartnerRepository.FindAsync(id);
        }

        public virtual async Task<ResPartnerEntity?> FindByCodeAsync(Guid applicationId, string code)
        {
            return await _resPartnerRepository.FindByCodeAsync(applicationId, code);
        }

        public virtual async Task<ResPartnerEntity?> FindByCodeAsync(Guid applicationId, string type, string code)
        {
            return await _resPartnerRepository.FindByCodeAsync(applicationId, type, code);
        }

        public virtual async Task<ResPartnerEntity?> FindByVatAsync(Guid applicationId, string vat)
        {
            return await _resPartnerRepository.FindByVatAsync(applicationId, vat);
        }

        public virtual async Task<ResPartnerEntity?> FindByEmailAsync(Guid applicationId, string email)
        {
            return await _resPartnerRepository.FindByEmailAsync(applicationId, email);
        }

        /// <summary>
        /// Reuses the list query with a model that sets only UserId. One user can therefore map to
        /// several partners in the application, and the result is a list rather than a single
        /// record.
        /// </summary>
        public virtual async Task<IEnumerable<ResPartnerEntity>?> FindByUserIdAsync(Guid applicationId, Guid userId)
        {
            return await _resPartnerRepository.ListAllAsync(applicationId, new ResPartnerQueryModel() { UserId = userId });
        }

        public virtual async Task<IEnumerable<ResPartnerEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> ids)
        {
            return await _resPartnerRepository.ListByIdsAsync(applicationId, ids);
        }

        /// <summary>
        /// The record is removed first and only then are interceptors told. They receive a
        /// one-element array holding whatever the repository returned, which is null when nothing
        /// was found.
        /// </summary>
        public virtual async Task<ResPartnerEntity?> DeleteAsync(Guid applicationId, Guid id, RequestUser actor)
        {
            var res = await _resPartnerRepository.DeleteAsync(applicationId, id);

            // Interceptors are awaited one at a time in ascending Order, so a later one sees any
            // effects of an earlier one. An exception from any of them stops the rest and reaches
            // the caller.
            foreach (var interceptor in _respartnerAfterDeletedInterceptors.OrderBy(x => x.Order))
            {
                await interceptor.Intercept(applicationId, [res], actor);
            }

            return res;
        }

        /// <summary>
        /// Bulk variant: the repository's result collection is passed unchanged to every
        /// after-deleted interceptor.
        /// </summary>
        public virtual async Task<IEnumerable<ResPartnerEntity>?> DeleteAsync(Guid applicationId, Guid[] deleteIds, RequestUser actor)
        {
            var res = await _resPartnerRepository.DeleteAsync(applicationId, deleteIds);

            foreach (var interceptor in _respartnerAfterDeletedInterceptors.OrderBy(x => x.Order))
            {
                await interceptor.Intercept(applicationId, res, actor);
            }

            return res;
        }

        /// <summary>
        /// Always creates a new partner, because the incoming Id is replaced with a random one. It
        /// calls the repositories directly, so no before-save or after-saved interceptor runs, and
        /// no code-derived id is assigned.
        /// </summary>
        public virtual async Task<ResPartnerEntity?> SaveWithResContactAsync(Guid applicationId, ResPartnerEntity resPartner, IEnumerable<ResContactEntity?>? lstResContact, Guid actorId)
        {
            // The VAT check here excludes no record, since the partner is new. Any stored partner
            // in the application with the same VAT rejects the call before anything is written.
            if (!string.IsNullOrEmpty(resPartner.Vat))
            {
                if (await _resPartnerRepository.FindByVatAsync(applicationId, resPartner.Vat) != null)
                {
                    throw new ArgumentException(IResPartnerService.Message_VatExists);
                }
            }

            // The random id means calling this twice with the same data produces two partners.
            resPartner.Id = Guid.NewGuid();
            resPartner.ApplicationId = applicationId;
            resPartner.CreatedOnDate = DateTime.Now;
            resPartner.CreatedByUserId = actorId;
            resPartner.LastModifiedOnDate = DateTime.Now;
            resPartner.LastModifiedByUserId = actorId;

            // The display name is built from VAT and name. For example, Vat "123" and Name "North
            // Store" give "123 - North Store". A null Name is joined as an empty string, giving
            // "123 - ".
            if (!string.IsNullOrEmpty(resPartner.Vat))
            {
                resPartner.DisplayName = string.Join(" - ", new[] { resPartner.Vat, resPartner.Name });
            }
            else
            {
                resPartner.DisplayName = resPartner.Name;
            }

            // The partner is written before its contacts, so the id placed in each contact's Refs
            // already belongs to a stored partner.
            await _resPartnerRepository.SaveAsync(applicationId, resPartner, actorId);

            // A null or empty contact list saves the partner alone.
            if (lstResContact != null && lstResContact.Any())
            {
                // Refs holds a JSON array containing just this partner's id. It is serialized once
                // and shared by every contact.
                var refs = JsonConvert.SerializeObject(new List<Guid> { resPartner.Id });

                // Every element must be non-null, because its fields are assigned directly. Any
                // incoming contact id is replaced, so existing contacts cannot be attached through
                // this path.
                foreach (var contact in lstResContact)
                {
                    contact.Id = Guid.NewGuid();
                    contact.Refs = refs;
                    contact.ApplicationId = applicationId;
                    contact.CreatedOnDate = DateTime.Now;
                    contact.CreatedByUserId = actorId;
                    contact.LastModifiedOnDate = DateTime.Now;
                    contact.LastModifiedByUserId = actorId;
                }

                // All contacts are written in one repository call with the same actor id as the
                // partner.
                await _resContactRepository.SaveAsync(applicationId, lstResContact, actorId);
            }

            return resPartner;
        }

        /// <summary>
        /// Applies only the fields the request supplies. Strings count only when non-empty and
        /// nullable values only when they have a value, so this method cannot clear a field back to
        /// null or empty. The result goes through the full save pipeline, including interceptors
        /// and the VAT check.
        /// </summary>
        public virtual async Task<ResPartnerEntity?> PatchUpdateAsync(Guid applicationId, Guid respartnerId, ResPartnerPatchRequestModel model, RequestUser actor)
        {
            if (!string.IsNullOrEmpty(model.Code))
            {
                // The code is checked against other partners before the stored record is loaded. A
                // code already held by this same partner passes.
                if (!await IsCodeAvailable(applicationId, respartnerId, model.Code))
                {
                    throw new ArgumentException(IResPartnerService.Message_CodeExists);
                }
            }

            // The lookup is scoped to the application, so an id that belongs to another
            // application reports not found.
            var respartner = await FindAsync(applicationId, respartnerId);
            if (respartner == null)
            {
                // Raised when the id is unknown in this application, after the code check has
                // already passed.
                throw new ArgumentException(IResPartnerService.Message_ResPartnerNotFound);
            }

            if (!string.IsNullOrEmpty(model.Code))
            {
                respartner.Code = model.Code;
            }
            if (!string.IsNullOrEmpty(model.Name))
            {
                respartner.Name = model.Name;
            }
            if (model.CompanyId.HasValue)
            {
                respartner.CompanyId = model.CompanyId;
            }
            if (model.Date.HasValue)
            {
                respartner.Date = model.Date;
            }
            if (!string.IsNullOrEmpty(model.DisplayName))
            {
                respartner.DisplayName = model.DisplayName;
            }
            if (!string.IsNullOrEmpty(model.Title))
            {
                respartner.Title = model.Title;
            }
            if (model.ParentId.HasValue)
            {
                respartner.ParentId = model.ParentId;
            }
            if (!string.IsNullOrEmpty(model.ParentName))
            {
                respartner.ParentName = model.ParentName;
            }
            if (!string.IsNullOrEmpty(model.Ref))
            {
                respartner.Ref = model.Ref;
            }
            if (!string.IsNullOrEmpty(model.RefName))
            {
                respartner.RefName = model.RefName;
            }
            if (!string.IsNullOrEmpty(model.Tz))
            {
                respartner.Tz = model.Tz;
            }
            if (!string.IsNullOrEmpty(model.Lang))
            {
                respartner.Lang = model.Lang;
            }
            if (!string.IsNullOrEmpty(model.LanguageName))
            {
                respartner.LanguageName = model.LanguageName;
            }
            if (model.UserId.HasValue)
            {
                respartner.UserId = model.UserId;
            }
            if (!string.IsNullOrEmpty(model.Vat))
            {
                respartner.Vat = model.Vat;
            }
            if (!string.IsNullOrEmpty(model.Website))
            {
                respartner.Website = model.Website;
            }
            if (!string.IsNullOrEmpty(model.Comment))
            {
                respartner.Comment = model.Comment;
            }
            if (model.CreditLimit.HasValue)
            {
                respartner.CreditLimit = model.CreditLimit;
            }
            if (!string.IsNullOrEmpty(model.Barcode))
            {
                respartner.Barcode = model.Barcode;
            }
            // Flags are copied only when the request carries a value, so an omitted flag keeps its
            // stored state instead of becoming false.
            if (model.IsActive.HasValue)
            {
                respartner.IsActive = model.IsActive.Value;
            }
            if (model.Customer.HasValue)
            {
                respartner.Customer = model.Customer.Value;
            }
            if (model.Supplier.HasValue)
            {
                respartner.Supplier = model.Supplier.Value;
            }
            if (model.Employee.HasValue)
            {
                respartner.Employee = model.Employee.Value;
            }
            if (!string.IsNullOrEmpty(model.Function))
            {
                respartner.Function = model.Function;
            }
            if (!string.IsNullOrEmpty(model.Type))
            {
                respartner.Type = model.Type;
            }
            if (!string.IsNullOrEmpty(model.Email))
            {
                respartner.Email = model.Email;
            }
            if (!string.IsNullOrEmpty(model.Mobile))
            {
                respartner.Mobile = model.Mobile;
            }
            if (model.IsCompany.HasValue)
            {
                respartner.IsCompany = model.IsCompany.Value;
            }
            if (model.IndustryId.HasValue)
            {
                respartner.IndustryId = model.IndustryId;
            }
            if (model.Color.HasValue)
            {
                respartner.Color = model.Color;
            }
            // Object-valued fields are replaced whole when present and never merged with the
            // stored value.
            if (model.UserInfo != null)
            {
                respartner.UserInfo = model.UserInfo;
            }
            if (model.CommercialPartnerId.HasValue)
            {
                respartner.CommercialPartnerId = model.CommercialPartnerId;
            }
            if (!string.IsNullOrEmpty(model.CommercialCompanyName))
            {
                respartner.CommercialCompanyName = model.CommercialCompanyName;
            }
            if (!string.IsNullOrEmpty(model.CompanyName))
            {
                respartner.CompanyName = model.CompanyName;
            }
            if (model.MessageMainAttachmentId.HasValue)
            {
                respartner.MessageMainAttachmentId = model.MessageMainAttachmentId;
            }
            if (!string.IsNullOrEmpty(model.MessageMainAttachmentPath))
            {
                respartner.MessageMainAttachmentPath = model.MessageMainAttachmentPath;
            }
            if (model.MessageBounce.HasValue)
            {
                respartner.MessageBounce = model.MessageBounce;
            }
            if (!string.IsNullOrEmpty(model.SignupToken))
            {
                respartner.SignupToken = model.SignupToken;
            }
            if (!string.IsNullOrEmpty(model.SignupType))
            {
                respartner.SignupType = model.SignupType;
            }
            if (model.SignupExpiration.HasValue)
            {
                respartner.SignupExpiration = model.SignupExpiration;
            }
            if (model.PartnerGid.HasValue)
            {
                respartner.PartnerGid = model.PartnerGid;
            }
            if (!string.IsNullOrEmpty(model.AdditionalInfo))
            {
                respartner.AdditionalInfo = model.AdditionalInfo;
            }
            if (!string.IsNullOrEmpty(model.PickingWarn))
            {
                respartner.PickingWarn = model.PickingWarn;
            }
            if (!string.IsNullOrEmpty(model.PickingWarnMsg))
            {
                respartner.PickingWarnMsg = model.PickingWarnMsg;
            }
            if (model.TeamId.HasValue)
            {
                respartner.TeamId = model.TeamId;
            }
            if (model.DebitLimit.HasValue)
            {
                respartner.DebitLimit = model.DebitLimit;
            }
            if (model.LastTimeEntriesChecked.HasValue)
            {
                respartner.LastTimeEntriesChecked = model.LastTimeEntriesChecked;
            }
            if (!string.IsNullOrEmpty(model.InvoiceWarn))
            {
                respartner.InvoiceWarn = model.InvoiceWarn;
            }
            if (!string.IsNullOrEmpty(model.InvoiceWarnMsg))
            {
                respartner.InvoiceWarnMsg = model.InvoiceWarnMsg;
            }
            if (!string.IsNullOrEmpty(model.SaleWarnMsg))
            {
                respartner.SaleWarnMsg = model.SaleWarnMsg;
            }
            if (!string.IsNullOrEmpty(model.PurchaseWarn))
            {
                respartner.PurchaseWarn = model.PurchaseWarn;
            }
            if (!string.IsNullOrEmpty(model.PurchaseWarnMsg))
            {
                respartner.PurchaseWarnMsg = model.PurchaseWarnMsg;
            }
            if (model.CalendarLastNotifAck.HasValue)
            {
                respartner.CalendarLastNotifAck = model.CalendarLastNotifAck;
            }
            if (model.AccountingObjectType.HasValue)
            {
                respartner.AccountingObjectType = model.AccountingObjectType;
            }
            if (model.WebsiteId.HasValue)
            {
                respartner.WebsiteId = model.WebsiteId;
            }
            if (!string.IsNullOrEmpty(model.PhoneNumber))
            {
                respartner.PhoneNumber = model.PhoneNumber;
            }
            if (!string.IsNullOrEmpty(model.Fax))
            {
                respartner.Fax = model.Fax;
            }
            if (model.IsSynchronized.HasValue)
            {
                respartner.IsSynchronized = model.IsSynchronized;
            }
            if (!string.IsNullOrEmpty(model.Fax))
            {
                respartner.Fax = model.Fax;
            }
            if (model.CountryId.HasValue)
            {
                respartner.CountryId = model.CountryId;
            }
            if (!string.IsNullOrEmpty(model.CountryCode))
            {
                respartner.CountryCode = model.CountryCode;
            }
            if (!string.IsNullOrEmpty(model.CountryName))
            {
                respartner.CountryName = model.CountryName;
            }
            if (model.StateId.HasValue)
            {
                respartner.StateId = model.StateId;
            }
            if (!string.IsNullOrEmpty(model.Province))
            {
                respartner.Province = model.Province;
            }
            if (!string.IsNullOrEmpty(model.ProvinceName))
            {
                respartner.ProvinceName = model.ProvinceName;
            }
            if (!string.IsNullOrEmpty(model.District))
            {
                respartner.District = model.District;
            }
            if (!string.IsNullOrEmpty(model.DistrictName))
            {
                respartner.DistrictName = model.DistrictName;
            }
            if (!string.IsNullOrEmpty(model.Ward))
            {
                respartner.Ward = model.Ward;
            }
            if (!string.IsNullOrEmpty(model.Street))
            {
                respartner.Street = model.Street;
            }
            if (!string.IsNullOrEmpty(model.Street2))
            {
                respartner.Street2 = model.Street2;
            }
            if (!string.IsNullOrEmpty(model.Zip))
            {
                respartner.Zip = model.Zip;
            }
            if (!string.IsNullOrEmpty(model.ImageUrl))
            {
                respartner.ImageUrl = model.ImageUrl;
            }
            if (!string.IsNullOrEmpty(model.Keyword))
            {
                respartner.Keyword = model.Keyword;
            }
            if (!string.IsNullOrEmpty(model.Vat))
            {
                respartner.Vat = model.Vat;
            }
            // Metadata objects are replaced wholesale when provided, so a caller sending partial
            // metadata overwrites the rest.
            if (model.MetadataObj != null)
            {
                respartner.MetadataObj = model.MetadataObj;
            }
            if (model.MetadataContentObjs != null)
            {
                respartner.MetadataContentObjs = model.MetadataContentObjs;
            }

            // The patched entity is sent as a one-element batch, which makes it pass the same
            // interceptors and VAT check as any other save.
            return (await SaveAsync(applicationId, [respartner], actor)).FirstOrDefault();
        }

        /// <summary>
        /// Single-entity convenience: wraps the partner in a one-element batch and returns the
        /// first entity the repository sends back.
        /// </summary>
        public virtual async Task<ResPartnerEntity> SaveAsync(Guid applicationId, ResPartnerEntity resPartner, RequestUser actor)
        {
            return (await SaveAsync(applicationId, [resPartner], actor)).FirstOrDefault();
        }

        /// <summary>
        /// Order matters here. Before-save interceptors see the batch before ids and application
        /// ids are filled in, so they may meet empty ids. The VAT check runs only once ids are
        /// final. After-saved interceptors see the repository's result rather than the input.
        /// </summary>
        public virtual async Task<IEnumerable<ResPartnerEntity>?> SaveAsync(Guid applicationId, IEnumerable<ResPartnerEntity?>? resPartners, RequestUser actor)
        {
            foreach (var interceptor in _respartnerBeforeSaveInterceptors.OrderBy(x => x.Order))
            {
                await interceptor.Intercept(applicationId, resPartners, actor);
            }

            foreach (var respartner in resPartners)
            {
                // A missing id is derived from the type name, application id and Code, so resaving
                // the same code in the same application yields the same id; without a Code it is random.
                if (respartner.Id == Guid.Empty)
                {
                    // For example, Code "C01" in application A produces the string
                    // "ResPartnerEntity-A-C01", which is then handed to GenerateGuidFromString.
                    respartner.Id = string.IsNullOrEmpty(respartner.Code) ? Guid.NewGuid() : GuidUtils.GenerateGuidFromString($"{nameof(ResPartnerEntity)}-{applicationId}-{respartner.Code}");
                }
                // Only an empty application id is filled in. A foreign one is kept so the next
                // step can detect the batch as copied from elsewhere.
                if (respartner.ApplicationId == Guid.Empty)
                {
                    respartner.ApplicationId = applicationId;
                }
            }

            // One foreign record is enough to remap the whole batch, including records that
            // already belong to this application.
            if (resPartners.Any(x => x.ApplicationId != applicationId))
            {
                await RecreateIdAndParentIdAsync(applicationId, resPartners);
            }

            foreach (var respartner in resPartners)
            {
                // The check runs after id assignment and the copy's remapping, so the partner's own
                // existing record is not counted as a clash.
                if (!string.IsNullOrEmpty(respartner.Vat))
                {
                    // Each record is checked only against stored partners, not against other
                    // records in the same batch. A stored holder with a different id rejects the
                    // whole save before anything is written.
                    if (!await IsVatAvailable(applicationId, respartner.Id, respartner.Vat))
                    {
                        throw new ArgumentException(IResPartnerService.Message_VatExists);
                    }
                }
            }

            // The repository receives only the acting user's id, while the after-saved
            // interceptors receive the full actor.
            var res = await _resPartnerRepository.SaveAsync(applicationId, resPartners, actor.UserId);

            foreach (var interceptor in _respartnerAfterSavedInterceptors.OrderBy(x => x.Order))
            {
                await interceptor.Intercept(applicationId, res, actor);
            }

            return res;
        }

        /// <summary>
        /// Trace with code "P1" held by partner X. Asking with X returns true, asking with Y
        /// returns false, and asking with null or Guid.Empty also returns false. The code is free
        /// whenever no partner holds it.
        /// </summary>
        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, Guid? resPartnerId, string code)
        {
            var respartner = await _resPartnerRepository.FindByCodeAsync(applicationId, code);

            if (respartner == null)
            {
                return true;
            }
            // A lifted comparison of a Guid with a null resPartnerId counts as different, so a new
            // record without an id is refused any code that is already taken.
            if ((resPartnerId.HasValue && resPartnerId == Guid.Empty) || respartner.Id != resPartnerId)
            {
                return false;
            }
            return respartner.Id == resPartnerId;
        }

        /// <summary>
        /// Same rule as the application-scoped overload, but the repository lookup is given only
        /// the code, with no application id.
        /// </summary>
        public virtual async Task<bool> IsCodeAvailable(Guid? resPartnerId, string code)
        {
            var respartner = await _resPartnerRepository.FindByCodeAsync(code);

            if (respartner == null)
            {
                return true;
            }
            if ((resPartnerId.HasValue && resPartnerId == Guid.Empty) || respartner.Id != resPartnerId)
            {
                return false;
            }
            return respartner.Id == resPartnerId;
        }

        /// <summary>
        /// Same availability rule applied to VAT within one application. Save uses it with the
        /// record's own id, so re-saving a partner keeps its VAT.
        /// </summary>
        public virtual async Task<bool> IsVatAvailable(Guid applicationId, Guid? resPartnerId, string vat)
        {
            var respartner = await _resPartnerRepository.FindByVatAsync(applicationId, vat);
            if (respartner == null)
            {
                return true;
            }
            if ((resPartnerId.HasValue && resPartnerId == Guid.Empty) || respartner.Id != resPartnerId)
            {
                return false;
            }
            return respartner.Id == resPartnerId;
        }

        /// <summary>
        /// Same rule, but the code lookup is narrowed to one partner type. The same code can
        /// therefore be free for one type while taken for another.
        /// </summary>
        public virtual async Task<bool> IsCodeByTypeAvailable(Guid applicationId, string type, Guid? resPartnerId, string code)
        {
            var respartner = await _resPartnerRepository.FindByCodeAsync(applicationId, type, code);

            if (respartner == null)
            {
                return true;
            }
            if ((resPartnerId.HasValue && resPartnerId == Guid.Empty) || respartner.Id != resPartnerId)
            {
                return false;
            }
            return respartner.Id == resPartnerId;
        }

        /// <summary>
        /// Unlike the patch, both values are assigned even when null, so this is how a partner's
        /// user link can be cleared. The save then runs the full pipeline.
        /// </summary>
        public virtual async Task<ResPartnerEntity?> UpdateUserIdAsync(Guid applicationId, Guid respartnerId, ResPartnerPatchUserIdRequest model, RequestUser actor)
        {
            var respartner = await FindAsync(applicationId, respartnerId);
            if (respartner == null)
            {
                throw new ArgumentException(IResPartnerService.Message_ResPartnerNotFound);
            }

            respartner.UserId = model.UserId;
            respartner.UserInfo = model.UserInfo;

            return await SaveAsync(applicationId, respartner, actor);
        }

        #region Private methods

        /// <summary>
        /// Moves a batch into this application. Each record adopts the id of a stored partner with
        /// the same code, or else gets a code-derived or random id. ParentId values inside the
        /// batch are then rewritten to follow their parents' new ids. For example, A (id 1, code
        /// "A") and child B (parent 1) with no stored match: A gets the id derived from
        /// "ResPartnerEntity-T-A", and B's ParentId is changed to that id.
        /// </summary>
        private async Task<IEnumerable<ResPartnerEntity>?> RecreateIdAndParentIdAsync(Guid applicationId, IEnumerable<ResPartnerEntity> entities)
        {
            // Maps each distinct parent id to itself. Parents outside the batch are never
            // reassigned, so children keep pointing at them unchanged.
            var parentIdsDict = entities.Where(x => x.ParentId.HasValue).Select(x => x.ParentId).Distinct().ToDictionary(t => t, t => t);

            foreach (var entity in entities)
            {
                // Every record is forced into the target application, overwriting whatever
                // application id it carried.
                entity.ApplicationId = applicationId;

                // The lookup runs against the target application, so records already stored there
                // are updated in place under their existing ids instead of being duplicated.
                var foundEntity = await FindByCodeAsync(applicationId, entity.Code);

                if (foundEntity != null)
                {
                    // A child of an entity matched by code is repointed at the partner found.
                    if (parentIdsDict.ContainsKey(entity.Id))
                    {
                        parentIdsDict[entity.Id] = foundEntity.Id;
                    }
                    // Adopting the stored id means the save targets the existing record.
                    entity.Id = foundEntity.Id;
                    continue;
                }

                // The previous id is kept so any child pointing at it can be redirected once the
                // new id is known.
                var oldId = entity.Id;
                if (!string.IsNullOrEmpty(entity.Code))
                {
                    entity.Id = GuidUtils.GenerateGuidFromString($"{nameof(ResPartnerEntity)}-{applicationId}-{entity.Code}");
                }
                else
                {
                    entity.Id = Guid.NewGuid();
                }

                if (parentIdsDict.ContainsKey(oldId))
                {
                    parentIdsDict[oldId] = entity.Id;
                }
            }

            // Parent links are rewritten only after every id is settled, so a child listed before
            // its parent in the batch is still remapped correctly.
            foreach (var item in parentIdsDict)
            {
                var parents = entities.Where(x => x.ParentId == item.Key);

                if (parents != null && parents.Any())
                {
                    // Only records whose ParentId equals the old key are changed. Entries that
                    // mapped to themselves leave their children as they were.
                    parents.ForEach(x => x.ParentId = item.Value);
                }
            }

            return entities;
        }

        #endregion
    }
}
