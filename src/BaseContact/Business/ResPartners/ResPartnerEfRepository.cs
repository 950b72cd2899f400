using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.ResContacts.Models;

namespace GALREVAN.BaseContact.Business.ResPartners;

/// <summary>
/// Partner persistence on EF Core. Entities are read by id through the cache, deletes are soft
/// (IsDeleted), and each batch is committed in one SaveChanges, after which the cache is cleared.
/// </summary>
public class ResPartnerEfRepository : IResPartnerRepository
{
    private const string CachePrefix = "GALREVAN-ResPartner-";
    private readonly BaseServiceDbContext _dataContext;
    private readonly ICacheService _cacheService;

    public ResPartnerEfRepository(BaseServiceDbContext dataContext, ICacheService cacheService)
    {
        _dataContext = dataContext;
        _cacheService = cacheService;
    }

    /// <summary>
    /// The table the DbContext maps partners to.
    /// </summary>
    protected string ResPartnerEntityTableName => _dataContext.Model.FindEntityType(typeof(ResPartnerEntity))!.GetTableName()!;

    public virtual Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel queryModel)
    {
        return GetAllAsync(new List<Guid> { applicationId }, queryModel);
    }

    /// <summary>
    /// One page of the live partners of the applications, filtered by the text searches and sorted
    /// by Sort ("-Id,+Name" when none is given). Missing paging values default to page 1 of 20.
    /// </summary>
    public virtual async Task<Pagination<ResPartnerEntity>> GetAllAsync(List<Guid> applicationIds, ResPartnerQueryModel queryModel)
    {
        queryModel.PageSize ??= 20;
        queryModel.CurrentPage ??= 1;
        var query = _dataContext.ResPartners.Where(x => applicationIds.Contains(x.ApplicationId) && x.IsDeleted == false);
        if (!string.IsNullOrEmpty(queryModel.FullTextSearch))
        {
            query = query.Where(BuildSearchPredicate(new[] { queryModel.FullTextSearch }));
        }
        if (queryModel.ListTextSearch?.Any() == true)
        {
            query = query.Where(BuildSearchPredicate(queryModel.ListTextSearch));
        }
        var sort = string.IsNullOrWhiteSpace(queryModel.Sort) ? "-Id,+Name" : queryModel.Sort;
        var idsPage = await query.GetIdsPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sort);
        var content = new List<ResPartnerEntity>();
        foreach (var id in idsPage.Content)
        {
            content.Add(await FindAsync(id));
        }
        return new Pagination<ResPartnerEntity>(content, idsPage.TotalRecords, idsPage.CurrentPage, idsPage.PageSize);
    }

    public virtual async Task<IEnumerable<ResPartnerEntity>> ListAllAsync(Guid applicationId, ResPartnerQueryModel queryModel)
    {
        return (await GetAllAsync(applicationId, queryModel)).Content;
    }

    public virtual Task<ResPartnerEntity?> FindAsync(Guid applicationId, Guid id)
    {
        return FindAsync(applicationId, id, false);
    }

    /// <summary>
    /// The live partner with this id in any application, through the cache.
    /// </summary>
    public virtual async Task<ResPartnerEntity?> FindAsync(Guid id)
    {
        return await _cacheService.GetOrCreate(BuildCacheKey(id),
            () => _dataContext.ResPartners.AsNoTracking().FirstOrDefaultAsync(x => x.IsDeleted == false && x.Id == id));
    }

    /// <summary>
    /// Reads through the cache keyed by id, or straight from the database when ignoreCache is true;
    /// a cached partner of another application is not returned.
    /// </summary>
    public virtual async Task<ResPartnerEntity?> FindAsync(Guid applicationId, Guid id, bool ignoreCache)
    {
        if (ignoreCache)
        {
            return await LiveResPartners(applicationId).FirstOrDefaultAsync(x => x.Id == id);
        }
        var resPartner = await _cacheService.GetOrCreate(BuildCacheKey(id),
            () => LiveResPartners(applicationId).FirstOrDefaultAsync(x => x.Id == id));
        return resPartner?.ApplicationId == applicationId ? resPartner : null;
    }

    public virtual async Task<ResPartnerEntity?> FindByCodeAsync(Guid applicationId, string code)
    {
        return await LiveResPartners(applicationId).FirstOrDefaultAsync(x => x.Code == code);
    }

    public virtual async Task<ResPartnerEntity?> FindByCodeAsync(string code)
    {
        return await _dataContext.ResPartners.AsNoTracking().FirstOrDefaultAsync(x => x.IsDeleted == false && x.Code == code);
    }

    public virtual async Task<ResPartnerEntity?> FindByCodeAsync(Guid applicationId, string type, string code)
    {
        return await LiveResPartners(applicationId).FirstOrDefaultAsync(x => x.Type == type && x.Code == code);
    }

    public virtual async Task<ResPartnerEntity?> FindByVatAsync(Guid applicationId, string vat)
    {
        return await LiveResPartners(applicationId).FirstOrDefaultAsync(x => x.Vat == vat);
    }

    public virtual async Task<ResPartnerEntity?> FindByEmailAsync(Guid applicationId, string email)
    {
        return await LiveResPartners(applicationId).FirstOrDefaultAsync(x => x.Email == email);
    }

    public virtual async Task<IEnumerable<ResPartnerEntity>> FindByUserIdAsync(Guid applicationId, Guid userId)
    {
        return await LiveResPartners(applicationId).Where(x => x.UserId == userId).ToListAsync();
    }

    public virtual Task<IEnumerable<ResPartnerEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> ids)
    {
        return ListByIdsAsync(applicationId, ids, false);
    }

    /// <summary>
    /// The live partners with those ids, in the order of the ids; unknown ids are left out.
    /// </summary>
    public virtual async Task<IEnumerable<ResPartnerEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> ids, bool ignoreCache)
    {
        var resPartners = new List<ResPartnerEntity>();
        foreach (var id in ids)
        {
            var resPartner = await FindAsync(applicationId, id, ignoreCache);
            if (resPartner != null)
            {
                resPartners.Add(resPartner);
            }
        }
        return resPartners;
    }

    public virtual async Task<ResPartnerEntity?> SaveAsync(Guid applicationId, ResPartnerEntity resPartner, Guid actorId)
    {
        return (await SaveAsync(applicationId, new[] { resPartner }, actorId)).FirstOrDefault();
    }

    /// <summary>
    /// An empty Id gets a fresh Guid. A partner not stored yet is inserted; a stored one takes the
    /// incoming values, keeping its Id, ApplicationId and creation fields.
    /// </summary>
    public virtual async Task<IEnumerable<ResPartnerEntity>> SaveAsync(Guid applicationId, IEnumerable<ResPartnerEntity> resPartners, Guid actorId)
    {
        var updated = new List<ResPartnerEntity>();
        foreach (var resPartner in resPartners)
        {
            var entity = default(ResPartnerEntity);
            if (resPartner.Id == Guid.Empty)
            {
                resPartner.Id = Guid.NewGuid();
            }
            else
            {
                entity = await FindAsync(applicationId, resPartner.Id);
            }

            resPartner.LastModifiedOnDate = DateTime.Now;
            resPartner.LastModifiedByUserId = actorId;
            if (entity == null)
            {
                resPartner.ApplicationId = applicationId;
                resPartner.CreatedOnDate = DateTime.Now;
                resPartner.CreatedByUserId = actorId;
                await _dataContext.ResPartners.AddAsync(resPartner);
            }
            else
            {
                resPartner.ApplicationId = entity.ApplicationId;
                resPartner.CreatedOnDate = entity.CreatedOnDate;
                resPartner.CreatedByUserId = entity.CreatedByUserId;
                _dataContext.ResPartners.Update(resPartner);
            }
            updated.Add(resPartner);
        }

        await _dataContext.SaveChangesAsync();
        foreach (var upd in updated)
        {
            InvalidCache(upd.Id);
        }
        return updated;
    }

    /// <summary>
    /// Soft delete; returns the partner, or null when there is none.
    /// </summary>
    public virtual async Task<ResPartnerEntity?> DeleteAsync(Guid applicationId, Guid id)
    {
        return (await DeleteAsync(applicationId, new[] { id })).FirstOrDefault();
    }

    /// <summary>
    /// Soft delete of each id found; returns those found.
    /// </summary>
    public virtual async Task<IEnumerable<ResPartnerEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds)
    {
        var deleted = new List<ResPartnerEntity>();
        foreach (var id in deleteIds)
        {
            var resPartner = await FindAsync(applicationId, id);
            if (resPartner == null)
            {
                continue;
            }
            resPartner.IsDeleted = true;
            resPartner.LastModifiedOnDate = DateTime.Now;
            deleted.Add(resPartner);
        }

        _dataContext.ResPartners.UpdateRange(deleted);
        await _dataContext.SaveChangesAsync();
        foreach (var resPartner in deleted)
        {
            InvalidCache(resPartner.Id);
        }
        return deleted;
    }

    #region Private
    private IQueryable<ResPartnerEntity> LiveResPartners(Guid applicationId)
    {
        return _dataContext.ResPartners.AsNoTracking().Where(x => x.ApplicationId == applicationId && x.IsDeleted == false);
    }

    /// <summary>
    /// Each keyword matches when one of the fields that the Dapper search reads contains it; the
    /// keywords are ORed.
    /// </summary>
    private static ExpressionStarter<ResPartnerEntity> BuildSearchPredicate(IEnumerable<string> keywords)
    {
        var predicate = PredicateBuilder.New<ResPartnerEntity>();
        foreach (var keyword in keywords)
        {
            predicate.Or(x => x.Code.Contains(keyword) || x.Vat.Contains(keyword) || x.Name.Contains(keyword)
                              || x.Email.Contains(keyword) || x.PhoneNumber.Contains(keyword)
                              || x.Street.Contains(keyword) || x.DisplayName.Contains(keyword));
        }
        return predicate;
    }

    private void InvalidCache(Guid id)
    {
        _cacheService.Remove(BuildCacheKey(id));
        _cacheService.Remove($"{CachePrefix}*");
    }

    private static string BuildCacheKey(Guid id)
    {
        return $"{CachePrefix}{id}";
    }
    #endregion
}
