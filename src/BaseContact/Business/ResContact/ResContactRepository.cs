/*
 * Stores and reads contacts through the EF Core context, with a per-id cache in front of single
 * reads. GetAllAsync filters and pages ids in the database, then loads each contact through
 * FindAsync, so page contents come from the cache when present. Saves and deletes look contacts up
 * through FindAsync, write with one SaveChangesAsync, and only then evict cache keys, so a failed
 * save leaves the cache untouched. Deletion is soft: IsDeleted is set and database reads filter
 * those rows out.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.ResContacts.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResContact
{
    public class ResContactRepository : IResContactRepository
    {
        /// <summary>
        /// Prefix for every cache key this class builds; per-contact keys append the id, the master
        /// key appends an asterisk.
        /// </summary>
        private const string CachePrefix = "GALREVAN-ResContact-";
        private readonly BaseServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public ResContactRepository(BaseServiceDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Builds one query from the filters, all ANDed together, and pages it by id. It then loads
        /// each id through FindAsync so page contents share the per-contact cache, while
        /// TotalRecords and paging values come from the id page.
        /// </summary>
        public virtual async Task<Pagination<ResContactEntity>> GetAllAsync(Guid applicationId, ResContactQueryModel queryModel)
        {
            // Null paging values default to page 1 with 20 rows, and the defaults are written back
            // onto the caller's model.
            queryModel.PageSize ??= 20;
            queryModel.CurrentPage ??= 1;
            // Soft-deleted rows and other applications' rows are excluded before any filter is
            // applied.
            var query = _dataContext.Contacts.Where(x => x.ApplicationId == applicationId && x.IsDeleted == false);
            // Search terms are ORed together: with terms "an" and "bo", a name containing either
            // one matches; the predicate is applied only when the list has terms.
            var predicate = PredicateBuilder.New<ResContactEntity>();
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                foreach (var textSearch in queryModel.ListTextSearch)
                {
                    predicate.Or(p => p.Name.Contains(textSearch));
                }
                query = query.Where(predicate);
            }
            if (!string.IsNullOrWhiteSpace(queryModel.Label))
            {
                // Substring match against the stored labels JSON text, not against a parsed label
                // list.
                query = query.Where(x => x.LabelsJson.Contains(queryModel.Label));
            }
            if (!string.IsNullOrWhiteSpace(queryModel.Ref))
            {
                // Substring match on Refs; GetContactsByRefAsync in the service relies on this
                // filter.
                query = query.Where(x => x.Refs.Contains(queryModel.Ref));
            }
            if (!string.IsNullOrWhiteSpace(queryModel.Name))
            {
                // Name is searched in three columns; FullTextSearch below uses a different set
                // that includes telephones and addresses but not Fullname.
                query = query.Where(x => x.Name.Contains(queryModel.Name)
                                      || x.Fullname.Contains(queryModel.Name)
                                      || x.Title.Contains(queryModel.Name));
            }
            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                query = query.Where(x => x.Name.Contains(queryModel.FullTextSearch)
                                      || x.Telephones.Contains(queryModel.FullTextSearch)
                                      || x.Addresses.Contains(queryModel.FullTextSearch)
                                      || x.Title.Contains(queryModel.FullTextSearch));
            }
            if (queryModel.OwnerId.HasValue)
            {
                // With an owner id, the owner's own contacts are kept along with every shared
                // contact, whoever created it.
                query = query.Where(x => x.CreatedByUserId == queryModel.OwnerId || x.IsShared == true);
            }
            if (queryModel.IsShared.HasValue)
            {
                // Applied after the owner filter, so IsShared=false together with an owner id
                // leaves only the owner's unshared contacts.
                query = query.Where(x => x.IsShared == queryModel.IsShared.Value);
            }
            // Stays empty when the default Name ordering is used; otherwise the raw Sort string is
            // passed to the paging helper.
            var orderBy = string.Empty;
            // A blank Sort or exactly "-LastModifiedOnDate" orders by Name ascending.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderBy(x => x.Name);
            }
            else
            {
                orderBy = queryModel.Sort;
            }

            var idsPage = await query.GetIdsPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, orderBy);
            var content = new List<ResContactEntity>();
            foreach (var i in idsPage.Content)
            {
                // Awaited one at a time, so a page of 20 uncached ids means 20 sequential database
                // reads, and the page order is kept.
                content.Add(await FindAsync(applicationId, i));
            }
            return new Pagination<ResContactEntity>(content, idsPage.TotalRecords, idsPage.CurrentPage, idsPage.PageSize);
        }

        /// <summary>
        /// Reads a contact through the cache keyed by id alone; a cached entry of another
        /// application is not returned. The database lookup skips deleted rows and rows from
        /// other applications.
        /// </summary>
        public virtual async Task<ResContactEntity> FindAsync(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(id);
            var resContact = await _cacheService.GetOrCreate(cacheKey, async () =>
                {
                    return await _dataContext.Contacts.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.IsDeleted == false && x.Id == id);
                });
            return resContact?.ApplicationId == applicationId ? resContact : null;
        }

        /// <summary>
        /// Soft-deletes one contact: the row stays, with IsDeleted set and the modifier fields
        /// stamped. An id that FindAsync cannot resolve throws ArgumentException before anything is
        /// written.
        /// </summary>
        public virtual async Task<ResContactEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            var resContact = await FindAsync(applicationId, id);
            if (resContact == null)
            {
                throw new ArgumentException(IResContactRepository.Message_ResContactNotFound);
            }
            resContact.IsDeleted = true;
            resContact.LastModifiedByUserId = actorId;
            resContact.LastModifiedOnDate = DateTime.Now;
            // FindAsync reads without tracking, so Update attaches the instance and marks its
            // columns modified for the save.
            _dataContext.Update(resContact);
            await _dataContext.SaveChangesAsync();
            // Eviction follows the commit, so the next FindAsync reloads from the database, where
            // deleted rows are filtered and null comes back.
            InvalidCache(resContact.Id);
            return resContact;
        }

        /// <summary>
        /// Marks every id first and writes them all in a single SaveChangesAsync; the first
        /// unresolved id throws before the save, so none of the batch is written.
        /// </summary>
        public virtual async Task<IEnumerable<ResContactEntity>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds, Guid actorId)
        {
            var listResContact = new List<ResContactEntity>();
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

            _dataContext.Contacts.UpdateRange(listResContact);
            await _dataContext.SaveChangesAsync();
            // deleteIds is enumerated a second time here to evict each key after the commit.
            foreach (var id in deleteIds)
            {
                InvalidCache(id);
            }

            return listResContact;
        }

        /// <summary>
        /// Delegates to the batch overload with one element and returns its single result.
        /// </summary>
        public virtual async Task<ResContactEntity> SaveAsync(Guid applicationId, ResContactEntity resContact, Guid actorId)
        {
            return (await SaveAsync(applicationId, new[] { resContact }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// An empty Id gets a fresh Guid and is inserted. A known Id has its editable fields copied
        /// onto the stored row, leaving ApplicationId and creation fields unchanged. A
        /// non-empty Id that is not found is inserted with that Id.
        /// </summary>
        public virtual async Task<IEnumerable<ResContactEntity>> SaveAsync(Guid applicationId, IEnumerable<ResContactEntity> resContacts, Guid actorId)
        {
            var updated = new List<ResContactEntity>();
            foreach (var resContact in resContacts)
            {
                // Stays null for a new Guid, which routes the contact to the insert branch without
                // a lookup.
                var entity = default(ResContactEntity);
                if (resContact.Id == Guid.Empty)
                {
                    resContact.Id = Guid.NewGuid();
                }
                else
                {
                    entity = await FindAsync(applicationId, resContact.Id);
                }

                if (entity == null)
                {
                    // Inserts use the caller's object, overwriting its ApplicationId and both
                    // audit pairs with this application, the actor and the current local time.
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
                    // Update copies onto the stored instance, so the returned entity is that
                    // instance rather than the caller's object; Id and IsDeleted are not copied.
                    entity.RefsObject = resContact.RefsObject;
                    entity.Name = resContact.Name;
                    entity.Title = resContact.Title;
                    entity.Fullname = resContact.Fullname;
                    entity.Birthday = resContact.Birthday;
                    entity.EventsObject = resContact.EventsObject;
                    entity.TelephonesObject = resContact.TelephonesObject;
                    entity.AddressesObject = resContact.AddressesObject;
                    entity.OrganizationsObject = resContact.OrganizationsObject;
                    entity.EmailObject = resContact.EmailObject;
                    entity.WebsiteObject = resContact.WebsiteObject;
                    entity.Notes = resContact.Notes;
                    entity.ImageUrl = resContact.ImageUrl;
                    entity.QRCodeUrl = resContact.QRCodeUrl;
                    entity.LabelsObjs = resContact.LabelsObjs;
                    entity.MetadataContent = resContact.MetadataContent;
                    entity.MetaContentType = resContact.MetaContentType;
                    entity.IsActive = resContact.IsActive;
                    entity.Order = resContact.Order;
                    entity.IsShared = resContact.IsShared;
                    entity.LastModifiedOnDate = DateTime.Now;
                    entity.LastModifiedByUserId = actorId;
                    _dataContext.Contacts.Update(entity);
                    updated.Add(entity);
                }
            }

            // One SaveChangesAsync commits the whole batch; if it throws, no cache key is evicted.
            await _dataContext.SaveChangesAsync();
            foreach (var upd in updated)
            {
                InvalidCache(upd.Id);
            }
            return updated;
        }
        #region Private
        /// <summary>
        /// Drops the contact's key and the key built by BuildCacheMasterKey after every write.
        /// </summary>
        private void InvalidCache(Guid id)
        {
            var cacheKey = BuildCacheKey(id);
            var masterCachePrefixkey = BuildCacheMasterKey();
            _cacheService.Remove(cacheKey);
            _cacheService.Remove(masterCachePrefixkey);
        }

        private string BuildCacheKey(Guid id)
        {
            // Produces keys such as "GALREVAN-ResContact-" followed by the id in its default Guid
            // format.
            return $"{CachePrefix}{id}";
        }

        private string BuildCacheMasterKey()
        {
            // Always the same string: the prefix followed by an asterisk.
            return $"{CachePrefix}*";
        }
        #endregion
    }
}
