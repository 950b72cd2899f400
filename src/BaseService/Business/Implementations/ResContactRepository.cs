/*
 * Stores and retrieves contact records scoped to an application id, reading through a cache and
 * writing through the EF Core context. Listing builds a filtered, sorted query, asks for one page
 * of ids, then resolves each id with FindAsync rather than reading rows from that query. FindAsync
 * loads untracked entities, so the delete and save methods reattach them with Update before
 * calling SaveChangesAsync. After each save the affected ids are removed from the cache, together
 * with the master key, so the next lookup reloads from the database. Deletes are soft: rows stay
 * and only IsDeleted is set.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseService.Business.Interfaces;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.ResContacts.Models;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.BaseService.Business.Implementations
{
    public class ResContactRepository : IResContactRepository
    {
        /// <summary>
        /// Shared start of both the per-contact keys and the master key, so InvalidCache can
        /// rebuild both from an id.
        /// </summary>
        private const string CachePrefix = "GALREVAN-ResContact-";
        private readonly BaseServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public ResContactRepository(BaseServiceDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public virtual async Task<Pagination<ResContactEntity>> GetAllAsync(Guid applicationId, ResContactQueryModel queryModel)
        {
            // Missing paging values default to 20 rows on page 1; writing them back into
            // queryModel lets the null-forgiving reads further down rely on them.
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;

            // Other applications' rows and soft-deleted rows are excluded before any optional
            // filter, and every later Where is ANDed onto this.
            var query = _dataContext.Contacts
                .Where(x => x.ApplicationId == applicationId && x.IsDeleted == false);

            //filter
            var predicate = PredicateBuilder.New<ResContactEntity>();
            // Search terms are ORed together on Name only, e.g. ["an", "bo"] keeps a contact whose
            // Name contains either; a null or empty list adds no condition.
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                foreach (var text in queryModel.ListTextSearch)
                    predicate = predicate.Or(p => p.Name.Contains(text));

                query = query.Where(predicate);
            }

            // Name matches against Name, Fullname or Title; whitespace-only values count as
            // absent, as in the filters below.
            if (!string.IsNullOrWhiteSpace(queryModel.Name))
            {
                query = query.Where(x => x.Name.Contains(queryModel.Name)|| x.Fullname.Contains(queryModel.Name)|| x.Title.Contains(queryModel.Name));
            }
            if (!string.IsNullOrWhiteSpace(queryModel.Label))
            {
                query = query.Where(x => x.LabelsJson.Contains(queryModel.Label));
            }
            if (!string.IsNullOrWhiteSpace(queryModel.Ref))
            {
                query = query.Where(x => x.Refs.Contains(queryModel.Ref));
            }
            // Full-text search looks in Name, Telephones, Addresses and Title, and unlike the Name
            // filter it does not look at Fullname.
            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                query = query.Where(x => x.Name.Contains(queryModel.FullTextSearch)
                                         || x.Telephones.Contains(queryModel.FullTextSearch)
                                         || x.Addresses.Contains(queryModel.FullTextSearch)
                                         || x.Title.Contains(queryModel.FullTextSearch));
            }

            // With an owner given, the result holds that user's own contacts plus every shared
            // contact, whoever created it.
            if(queryModel.OwnerId.HasValue)
            {
                query = query.Where(x => x.CreatedByUserId == queryModel.OwnerId
                                         || x.IsShared == true);
            }
            // IsShared is applied on top, so OwnerId together with IsShared false leaves only the
            // owner's unshared contacts.
            if (queryModel.IsShared.HasValue)
            {
                query = query.Where(x => x.IsShared == queryModel.IsShared.Value);
            }

            //sort
            var columnSort = string.Empty;
            
            // check xem yêu cầu sort có theo và khác sort date ;
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                // An empty sort and the value -LastModifiedOnDate both give ordering by Name with
                // columnSort left empty; any other value is handed to GetIdsPagedAsync unchanged.
                query = query.OrderBy(x => x.Name);
            }
            else
            {
                columnSort = queryModel.Sort;
            }

            // Only ids are fetched for the page, and full entities are loaded one by one below.
            var idsPage = await query.GetIdsPagedAsync(queryModel.CurrentPage!.Value, queryModel.PageSize!.Value, columnSort);

            return new Pagination<ResContactEntity>(
                await idsPage.Content.SelectAsync(async x => await FindAsync(applicationId, x)),
                idsPage.TotalRecords,
                idsPage.CurrentPage,
                idsPage.PageSize
            );
        }

        public virtual async Task<ResContactEntity?> FindAsync(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(id);
            // The cache key holds only the contact id, not the application id, so a cached entry
            // is returned only when it belongs to the application asked for.
            var resContact = await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                // AsNoTracking keeps the loaded object detached from this context, so callers that
                // change it must call Update for the change to be saved.
                return await _dataContext.Contacts
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.ApplicationId == applicationId
                                && x.IsDeleted == false
                                && x.Id == id);
            });
            return resContact?.ApplicationId == applicationId ? resContact : null;
        }

        public virtual async Task<ResContactEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            // A missing, soft-deleted or other-application contact raises ArgumentException before
            // anything is written.
            var resContact = await FindAsync(applicationId, id);
            if (resContact == null)
            {
                throw new ArgumentException(IResContactRepository.Message_ResContactNotFound);
            }

            // The row stays, and IsDeleted makes both the listing query and the database lookup in
            // FindAsync skip it afterwards.
            resContact.IsDeleted = true;
            resContact.LastModifiedByUserId = actorId;
            resContact.LastModifiedOnDate = DateTime.Now;
            // Update attaches the untracked entity and marks it modified, so SaveChangesAsync
            // writes all its columns.
            _dataContext.Update(resContact);
            await _dataContext.SaveChangesAsync();
            // Removal comes after the save, so a lookup made after this call reloads the row, now
            // flagged deleted, and finds nothing.
            InvalidCache(resContact.Id);

            return resContact;
        }

        public virtual async Task<IEnumerable<ResContactEntity>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds, Guid actorId)
        {
            List<ResContactEntity> listResContact = new List<ResContactEntity>();
            // All ids are checked before anything is saved; the first missing one throws and no
            // row of the batch is written.
            foreach (var id in deleteIds)
            {
                var resContact = await FindAsync(applicationId, id);
                if (resContact == null)
                {
                    throw new ArgumentException(IResContactRepository.Message_ResContactNotFound);
                }

                resContact.IsDeleted = true;
                resContact.LastModifiedByUserId = actorId;
                resContact.LastModifiedOnDate = DateTime.Now;
                listResContact.Add(resContact);
            }
            // The whole batch is written by one UpdateRange and one SaveChangesAsync.
            _dataContext.Contacts.UpdateRange(listResContact);
            await _dataContext.SaveChangesAsync();

            foreach (var id in deleteIds)
            {
                InvalidCache(id);
            }

            return listResContact;
        }

        public virtual async Task<ResContactEntity> SaveAsync(Guid applicationId, ResContactEntity resContact, Guid actorId)
        {
            // The batch overload adds one entity per input, so FirstOrDefault here yields the
            // single saved contact.
            return (await this.SaveAsync(applicationId, new[] { resContact }, actorId)).FirstOrDefault()!;
        }

        public virtual async Task<IEnumerable<ResContactEntity>> SaveAsync(Guid applicationId, IEnumerable<ResContactEntity> resContacts, Guid actorId)
        {
            List<ResContactEntity> updated = new List<ResContactEntity>();
            foreach (var resContact in resContacts)
            {
                ResContactEntity? itemUpdate = null;
                // An empty id marks a new contact and receives a fresh Guid; a non-empty id is
                // looked up first.
                if (resContact.Id == Guid.Empty)
                {
                    resContact.Id = Guid.NewGuid();
                }
                else
                {
                    itemUpdate = await FindAsync(applicationId, resContact.Id);
                }

                // Inserts happen both for new ids and for a given id that FindAsync cannot find in
                // this application, e.g. a client-chosen Guid, which is then kept as the key.
                if (itemUpdate == null)
                {
                    // The application id and creation audit fields are set only on insert; the
                    // update branch below leaves them as stored.
                    resContact.ApplicationId = applicationId;
                    resContact.CreatedOnDate = DateTime.Now;
                    resContact.CreatedByUserId = actorId;
                    resContact.LastModifiedOnDate = DateTime.Now;
                    resContact.LastModifiedByUserId = actorId;
                    await _dataContext.Contacts.AddAsync(resContact);
                    updated.Add(resContact);
                }
                else
                {
                    // Only these fields are copied from the input onto the stored entity; any
                    // other property of the input is ignored on update.
                    itemUpdate.RefsObject = resContact.RefsObject;
                    itemUpdate.Name = resContact.Name;
                    itemUpdate.Title = resContact.Title;
                    itemUpdate.Fullname = resContact.Fullname;
                    itemUpdate.Birthday = resContact.Birthday;
                    itemUpdate.EventsObject = resContact.EventsObject;
                    itemUpdate.TelephonesObject = resContact.TelephonesObject;
                    itemUpdate.AddressesObject = resContact.AddressesObject;
                    itemUpdate.OrganizationsObject = resContact.OrganizationsObject;
                    itemUpdate.EmailObject = resContact.EmailObject;
                    itemUpdate.WebsiteObject = resContact.WebsiteObject;
                    itemUpdate.Notes = resContact.Notes;
                    itemUpdate.ImageUrl = resContact.ImageUrl;
                    itemUpdate.QRCodeUrl = resContact.QRCodeUrl;
                    itemUpdate.LabelsObjs = resContact.LabelsObjs;
                    itemUpdate.MetadataContent = resContact.MetadataContent;
                    itemUpdate.MetaContentType = resContact.MetaContentType;
                    itemUpdate.IsActive = resContact.IsActive;
                    itemUpdate.Order = resContact.Order;
                    itemUpdate.LastModifiedOnDate = DateTime.Now;
                    itemUpdate.LastModifiedByUserId = actorId;
                    // As in DeleteAsync, Update reattaches the untracked entity loaded by
                    // FindAsync.
                    _dataContext.Contacts.Update(itemUpdate);
                    updated.Add(itemUpdate);
                }
            }
            // All inserts and updates in the batch reach the database in one SaveChangesAsync
            // call.
            await _dataContext.SaveChangesAsync();

            foreach (var item in updated)
            {
                // New contacts are included too, so the master key is removed whenever a contact
                // is added or changed.
                InvalidCache(item.Id);
            }

            return updated;
        }


        // --- helper methods ---
        private void InvalidCache(Guid id)
        {
            // Every caller runs this only after SaveChangesAsync completes, so reads that follow
            // see the stored state.
            string cacheKey = BuildCacheKey(id);
            string cacheMasterKey = BuildCacheMasterKey();
            _cacheService.Remove(cacheKey);
            _cacheService.Remove(cacheMasterKey);
        }

        private string BuildCacheKey(Guid id)
        {
            // The key depends on the id alone, e.g. the prefix followed by the id's standard
            // hyphenated text.
            return $"{CachePrefix}{id}";
        }
        private string BuildCacheMasterKey()
        {
            // The asterisk is part of the key text passed to Remove; how it is treated there is up
            // to ICacheService.
            return $"{CachePrefix}*";
        }
    }
}
