/*
 * Manages partner records per application. Lookups by id, code, VAT number or user id, and
 * deletes, go straight to the partner repository. SaveWithResContactAsync creates a new partner
 * together with its contacts: it rejects a VAT number already used in the application, stamps
 * identity and audit fields, builds the display name, saves the partner, and then links each
 * contact to it through a JSON array that holds the partner id. The single-entity SaveAsync goes
 * through the batch overload, and IsCodeAvailable checks code uniqueness while letting a partner
 * keep its own code.
 */
using GALREVAN.BaseService.Business.Interfaces;
using GALREVAN.BaseService.Entities;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseService.Business.Helpers;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Constants;
using GALREVAN.ResContacts.Models;
using Newtonsoft.Json;

namespace GALREVAN.BaseService.Business.Implementations
{
    public class ResPartnerService : IResPartnerService
    {
        private readonly IResPartnerRepository _resPartnerRepository;
        private readonly IResContactRepository _resContactRepository;
        private readonly GALREVAN.BaseCategory.Business.IBaseCategoryRepository _baseCategoryRepository;

        public ResPartnerService(
            IResPartnerRepository resPartnerRepository,
            GALREVAN.BaseCategory.Business.IBaseCategoryRepository baseCategoryRepository,
            IResContactRepository resContactRepository
            )
        {
            _resPartnerRepository = resPartnerRepository;
            _baseCategoryRepository = baseCategoryRepository;
            _resContactRepository = resContactRepository;
        }

        public virtual async Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel queryModel)
        {
            return await _resPartnerRepository.GetAllAsync(applicationId, queryModel);
        }

        public virtual async Task<ResPartnerEntity> FindAsync(Guid applicationId, Guid id)
        {
            return await _resPartnerRepository.FindAsync(applicationId, id);
        }

        public virtual async Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            return await _resPartnerRepository.FindByCodeAsync(applicationId, code);
        }


        public virtual async Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string code, string type)
        {
            return await _resPartnerRepository.FindByCodeAsync(applicationId, code, type);
        }

        public virtual async Task<ResPartnerEntity> FindByVatAsync(Guid applicationId, string vat)
        {
            return await _resPartnerRepository.FindByVatAsync(applicationId, vat);
        }


        public virtual async Task<ResPartnerEntity> FindByUserIdAsync(Guid applicationId, Guid userId)
        {
            return await _resPartnerRepository.FindByUserIdAsync(applicationId, userId);
        }

        public virtual async Task<ResPartnerEntity> DeleteAsync(Guid applicationId, Guid id)
        {
            return await _resPartnerRepository.DeleteAsync(applicationId, id);
        }

        public virtual async Task<IEnumerable<ResPartnerEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds)
        {
            return await _resPartnerRepository.DeleteAsync(applicationId, deleteIds);
        }

        /// <summary>
        /// This always creates and never updates, because the incoming Id is replaced. The partner
        /// and its contacts are saved by two separate repository calls, so if the contact save
        /// throws, the partner save has already run.
        /// </summary>
        public virtual async Task<ResPartnerEntity> SaveWithResContactAsync(Guid applicationId, ResPartnerEntity resPartner, IEnumerable<ResContactEntity> lstResContact, Guid actorId)
        {
            // A null or empty VAT skips the uniqueness check, so any number of partners may lack
            // one. A match anywhere in the application raises ArgumentException with the message
            // key from IResPartnerService.
            if (!string.IsNullOrEmpty(resPartner.Vat))
            {
                var checkExist = await _resPartnerRepository.FindByVatAsync(applicationId, resPartner.Vat);
                if (checkExist != null)
                {
                    throw new ArgumentException(IResPartnerService.Message_VatExists);
                }
            }

            // The Id must be assigned before saving because the contacts below embed it in their
            // Refs.
            resPartner.Id = Guid.NewGuid();
            resPartner.ApplicationId = applicationId;
            // Local time is read by two separate DateTime.Now calls, so the created and modified
            // stamps can differ by a few ticks.
            resPartner.CreatedOnDate = DateTime.Now;
            resPartner.CreatedByUserId = actorId;
            resPartner.LastModifiedOnDate = DateTime.Now;
            resPartner.LastModifiedByUserId = actorId;

            if (!string.IsNullOrEmpty(resPartner.Vat))
            {
                // For example, Vat "0101" and Name "Alpha" give "0101 - Alpha". A null Name is
                // joined as empty text, which gives "0101 - ".
                resPartner.DisplayName = string.Join(" - ", new string[] { resPartner.Vat, resPartner.Name });
            }
            else
            {
                resPartner.DisplayName = resPartner.Name;
            }

            // The repository's return value is ignored, and the method returns the same instance
            // it mutated above.
            await _resPartnerRepository.SaveAsync(applicationId, resPartner, actorId);

            // A null or empty contact list skips the contact save entirely.
            if (lstResContact != null && lstResContact.Any())
            {
                // This yields a one-element JSON array holding the partner id. It is serialized
                // once and the same string is assigned to every contact.
                var refs = JsonConvert.SerializeObject(new List<Guid> { resPartner.Id });

                foreach (var item in lstResContact)
                {
                    // Overwriting each Id makes every contact a new record, and it mutates the
                    // caller's objects in place.
                    item.Id = Guid.NewGuid();
                    item.Refs = refs;
                    item.ApplicationId = applicationId;
                    item.CreatedOnDate = DateTime.Now;
                    item.CreatedByUserId = actorId;
                    item.LastModifiedOnDate = DateTime.Now;
                    item.LastModifiedByUserId = actorId;
                }

                await _resContactRepository.SaveAsync(applicationId, lstResContact, actorId);
            }

            return resPartner;
        }

        public virtual async Task<ResPartnerEntity> SaveAsync(Guid applicationId, ResPartnerEntity resPartner, Guid actorId)
        {
            // The partner is wrapped in a one-element array. FirstOrDefault yields null if the
            // repository returns an empty sequence.
            return (await SaveAsync(applicationId, new ResPartnerEntity[] { resPartner }, actorId)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<ResPartnerEntity>> SaveAsync(Guid applicationId, IEnumerable<ResPartnerEntity> resPartners, Guid actorId)
        {
            return await _resPartnerRepository.SaveAsync(applicationId, resPartners, actorId);
        }

        /// <summary>
        /// Example: partner A already holds code "P01". Passing A's id returns true. Passing
        /// another partner's id, or null, returns false. A code no partner holds returns true.
        /// </summary>
        public virtual async Task<bool> IsCodeAvailable(Guid applicationId, Guid? resPartnerId, string code)
        {
            var resPartner = await _resPartnerRepository.FindByCodeAsync(applicationId, code);

            if (resPartner == null)
            {
                return true;
            }

            // Guid.Empty counts as no id, so a new record with an empty id can never claim a code
            // that is already taken.
            if (resPartnerId.HasValue && resPartnerId != Guid.Empty && resPartner.Id == resPartnerId.Value)
            {
                return true;
            }

            return false;
        }
    }
}
