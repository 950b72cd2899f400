/*
 * Exposes contact operations to callers and forwards storage to the repository. After a save or
 * delete has been committed, it runs every registered interceptor of the matching kind in
 * ascending Order, one after another, passing the affected entities and the acting user. Patch
 * updates fetch each contact, overlay only the fields the request supplies, save the batch in one
 * repository call and map the results to response models.
 */
using GALREVAN.BaseContact.Business.ResContact.Interceptors;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace GALREVAN.BaseContact.Business.ResContact
{
    public class ResContactService : IResContactService
    {
        /// <summary>
        /// All registered after-delete interceptors; they are sorted by Order on each call, not
        /// once here.
        /// </summary>
        private readonly IEnumerable<IResContactAfterDeletedInterceptor> _resContactAfterDeletedInterceptors;
        private readonly IEnumerable<IResContactAfterSavedInterceptor> _resContactAfterSavedInterceptors;
        private readonly IResContactRepository _resContactRepository;
        public ResContactService(IResContactRepository resContactRepository,
            IEnumerable<IResContactAfterDeletedInterceptor> resContactAfterDeletedInterceptors,
            IEnumerable<IResContactAfterSavedInterceptor> resContactAfterSavedInterceptors,
            ILogger<ResContactService> logger)
        {
            _resContactRepository = resContactRepository;
            _resContactAfterDeletedInterceptors = resContactAfterDeletedInterceptors;
            _resContactAfterSavedInterceptors = resContactAfterSavedInterceptors;
        }

        public virtual async Task<Pagination<ResContactEntity>> GetAllAsync(Guid applicationId, ResContactQueryModel queryModel)
        {
            return await _resContactRepository.GetAllAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Returns only the first page, because CurrentPage is left null and the repository
        /// defaults it to 1, so matches beyond 999 are cut off. Ref is matched as a substring of
        /// Refs.
        /// </summary>
        public virtual async Task<IEnumerable<ResContactEntity>> GetContactsByRefAsync(Guid applicationId, string reference)
        {
            var query = new ResContactQueryModel
            {
                PageSize = 999,
                Ref = reference
            };
            var resContacts = await _resContactRepository.GetAllAsync(applicationId, query);
            return resContacts.Content;
        }

        public virtual async Task<ResContactEntity> FindAsync(Guid applicationId, Guid id)
        {
            return await _resContactRepository.FindAsync(applicationId, id);
        }

        public virtual async Task<ResContactEntity> SaveAsync(Guid applicationId, ResContactEntity resContact, RequestUser actor)
        {
            var res = await _resContactRepository.SaveAsync(applicationId, resContact, actor.UserId);
            // Runs after the repository has committed, so a throwing interceptor leaves the
            // contact saved; each interceptor receives a one-element array.
            foreach (var interceptor in _resContactAfterSavedInterceptors.OrderBy(x => x.Order))
            {
                await interceptor.Intercept(applicationId, new[] { res }, actor);
            }
            return res;
        }

        public virtual async Task<ResContactResponseModel> PatchUpdateAsync(Guid applicationId, ResContactPatchUpdateResquestModel model, RequestUser actor)
        {
            var listResults = await PatchUpdateAsync(applicationId, new List<ResContactPatchUpdateResquestModel> { model }, actor);
            return listResults.FirstOrDefault();
        }

        /// <summary>
        /// Any unknown id throws before the repository is called, so the batch is saved together or
        /// not at all. Unlike SaveAsync, after-saved interceptors are not run here.
        /// </summary>
        public virtual async Task<IEnumerable<ResContactResponseModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<ResContactPatchUpdateResquestModel> models, RequestUser actor)
        {
            var resUpdates = new List<ResContactEntity>();
            foreach (var model in models)
            {
                // The cache hands out a copy, so when a later id throws, these changes are dropped
                // and the cached entry stays as it was.
                var resContact = await FindAsync(applicationId, model.Id);
                if (resContact == null)
                {
                    throw new ArgumentException(IResContactRepository.Message_ResContactNotFound);
                }

                // A null field means leave unchanged, so a patch cannot set a field to null; with
                // only Name="A" supplied, every other field keeps its stored value.
                if (model.RefsObject != null)
                {
                    resContact.RefsObject = model.RefsObject;
                }
                if (model.Name != null)
                {
                    resContact.Name = model.Name;
                }
                if (model.Title != null)
                {
                    resContact.Title = model.Title;
                }
                if (model.Fullname != null)
                {
                    resContact.Fullname = model.Fullname;
                }
                if (model.Birthday != null)
                {
                    resContact.Birthday = model.Birthday;
                }
                if (model.EventsObject != null)
                {
                    resContact.EventsObject = model.EventsObject;
                }
                if (model.TelephonesObject != null)
                {
                    resContact.TelephonesObject = model.TelephonesObject;
                }
                if (model.AddressesObject != null)
                {
                    resContact.AddressesObject = model.AddressesObject;
                }
                if (model.OrganizationsObject != null)
                {
                    resContact.OrganizationsObject = model.OrganizationsObject;
                }
                if (model.EmailObject != null)
                {
                    resContact.EmailObject = model.EmailObject;
                }
                if (model.WebsiteObject != null)
                {
                    resContact.WebsiteObject = model.WebsiteObject;
                }
                if (model.Notes != null)
                {
                    resContact.Notes = model.Notes;
                }
                if (model.ImageUrl != null)
                {
                    resContact.ImageUrl = model.ImageUrl;
                }
                if (model.QRCodeUrl != null)
                {
                    resContact.QRCodeUrl = model.QRCodeUrl;
                }
                if (model.LabelsObjs != null)
                {
                    resContact.LabelsObjs = model.LabelsObjs;
                }
                // Value-type fields use HasValue in the same way, so false and 0 are applied while
                // null is skipped.
                if (model.Order.HasValue)
                {
                    resContact.Order = model.Order;
                }
                if (model.IsActive.HasValue)
                {
                    resContact.IsActive = model.IsActive.Value;
                }
                if (model.MetadataContent != null)
                {
                    resContact.MetadataContent = model.MetadataContent;
                }
                if (model.MetaContentType != null)
                {
                    resContact.MetaContentType = model.MetaContentType;
                }
                if (model.IsShared.HasValue)
                {
                    resContact.IsShared = model.IsShared.Value;
                }

                if (model.RefsObject != null)
                {
                    resContact.RefsObject = model.RefsObject;
                }

                resUpdates.Add(resContact);
            }


            // The repository looks each id up again and copies these fields onto the stored row,
            // stamping the modifier fields.
            var updated = await _resContactRepository.SaveAsync(applicationId, resUpdates, actor.UserId);
            // Maps the entities returned by the repository, so the response reflects the stored
            // instances.
            return updated.ToList().AutoMap<ResContactEntity, ResContactResponseModel>();
        }

        public virtual async Task<ResContactEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor)
        {
            // The repository throws on an unknown id, so interceptors run only after a successful
            // soft delete and see IsDeleted set.
            var result = await _resContactRepository.DeleteAsync(applicationId, id, actor.UserId);
            foreach (var interceptor in _resContactAfterDeletedInterceptors.OrderBy(x => x.Order))
            {
                await interceptor.Intercept(applicationId, new[] { result }, actor);
            }
            return result;
        }

        public virtual async Task<IEnumerable<ResContactEntity>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds, RequestUser actor)
        {
            var result = await _resContactRepository.DeleteManyAsync(applicationId, deleteIds, actor.UserId);
            foreach (var interceptor in _resContactAfterDeletedInterceptors.OrderBy(x => x.Order))
            {
                // Each interceptor receives the whole batch in one call rather than one call per
                // contact.
                await interceptor.Intercept(applicationId, result, actor);
            }
            return result;
        }
    }
}
