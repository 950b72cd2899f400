/*
 * Keeps rows linking user ids to a res partner within an application in the
 * ResPartnerMapUserEntities set of the shared database context. The add path first reads the
 * current links through GetUserIdsByResPartner and rejects the whole batch if any requested user
 * is already linked, so nothing is written in that case. The delete paths load the matching rows,
 * remove them and save, returning the user ids of the removed rows; the single-partner delete
 * reuses the list overload. Each write saves on its own.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseContact.Business.ResPartnerMapUser;
using GALREVAN.BaseService.Entities;
using System.Text.Json;

namespace GALREVAN.BaseContact.Business;

public class ResPartnerMapUserRepository : ResPartnerMapUser.IResPartnerMapUserService
{
    private readonly BaseServiceDbContext _dataContext;
    public ResPartnerMapUserRepository(BaseServiceDbContext dataContext)
    {
        _dataContext = dataContext;
    }

    public async Task<IEnumerable<Guid>> AddUsersToResPartner(Guid applicationId, Guid resPartnerId, IEnumerable<Guid> userIds)
    {
        var userInRes = await GetUserIdsByResPartner(applicationId, resPartnerId);
        // Example: linked {A, B} and requested {B, C} give {B}, so the call throws with the JSON
        // array holding B as its message.
        var existUsers = userInRes.Where(x => userIds.Contains(x));
        // Except also drops repeats, so requesting {C, C} inserts a single row for C.
        var saveUserIds = userIds.Except(userInRes);
        if (existUsers.Any())
            throw new ArgumentException(System.Text.Json.JsonSerializer.Serialize(existUsers) ?? "");

        List<ResPartnerMapUserEntity> entities = new List<ResPartnerMapUserEntity>();

        foreach (var userId in saveUserIds)
            entities.Add(new() { ApplicationId = applicationId, UserId = userId, ResPartnerId = resPartnerId});


        await _dataContext.AddRangeAsync(entities);
        await _dataContext.SaveChangesAsync();

        return saveUserIds;
    }

    public async Task<IEnumerable<Guid>> DeleteUsersToResPartner(Guid applicationId, Guid resPartnerId, IEnumerable<Guid> userIds)
    {
        var deleteEntities = await _dataContext.ResPartnerMapUserEntities.Where(x => x.ResPartnerId == resPartnerId && x.ApplicationId == applicationId && userIds.Contains(x.UserId)).ToListAsync();

        _dataContext.RemoveRange(deleteEntities);
        await _dataContext.SaveChangesAsync();

        return deleteEntities.Select(x => x.UserId).ToList() ;
    }

    public async Task<IEnumerable<Guid>> GetUserIdsByResPartner(Guid applicationId, Guid resPartnerId)
    {

        var entities = await  _dataContext.ResPartnerMapUserEntities.AsNoTracking().Where(x => x.ResPartnerId == resPartnerId && x.ApplicationId == applicationId).ToListAsync();

        return entities.Select(x => x.UserId).ToList();
    }

    public async Task<IEnumerable<Guid>> DeleteUsersToResPartner(Guid applicationId, List<Guid> resPartnerIds)
    {
        var deleteEntities = await _dataContext.ResPartnerMapUserEntities.Where(x => x.ApplicationId == applicationId && resPartnerIds.Contains(x.ResPartnerId)).ToListAsync();

        _dataContext.RemoveRange(deleteEntities);
        await _dataContext.SaveChangesAsync();

        // A user linked to several of the given partners appears once per removed row.
        return deleteEntities.Select(x => x.UserId).ToList();
    }

    public async Task<IEnumerable<Guid>> DeleteUsersToResPartner(Guid applicationId, Guid resPartnerId)
    {
        return await DeleteUsersToResPartner(applicationId, new List<Guid> { resPartnerId });
    }
}
