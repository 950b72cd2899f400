/*
 * Persists partner-user links as ResPartnerMapUserEntity rows through BaseServiceDbContext,
 * filtering every query by application id as well as partner. Adding reads the partner's current
 * user ids first and inserts only the missing ones. Deleting first reads the user ids of the
 * matching rows, then removes those rows and returns the ids. Each write method saves at once with
 * SaveChangesAsync.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResPartnerMapUser;

public class ResPartnerMapUserRepository : IResPartnerMapUserRepository
{
    private readonly BaseServiceDbContext _dataContext;

    public ResPartnerMapUserRepository(BaseServiceDbContext dataContext)
    {
        _dataContext = dataContext;
    }

    public async Task<IEnumerable<Guid>> AddUsersByResPartnerAsync(Guid applicationId, Guid resPartnerId, IEnumerable<Guid> userIds)
    {
        var resPartnerAccount = await GetUserIdsByResPartnerAsync(applicationId, resPartnerId);
        // Except drops ids already linked and also collapses repeats, because it yields distinct
        // values: existing {A} with input {A, B, B} gives {B}. The result is deferred and is
        // evaluated again, against the loaded list, when the caller reads the return value.
        var saveUserIds = userIds.Except(resPartnerAccount);

        _dataContext.AddRange(saveUserIds.Select(x =>
            new ResPartnerMapUserEntity
            {
                UserId = x,
                ResPartnerId = resPartnerId,
                ApplicationId = applicationId
            }
        ));

        await _dataContext.SaveChangesAsync();

        return saveUserIds;
    }

    public async Task<ResPartnerMapUserEntity?> FindUserInOtherResPartnerAsync(Guid applicationId, Guid resPartnerId, Guid userId)
    {
        // No ordering is applied, so if the user is linked to several other partners, which row
        // comes back is not fixed.
        return await _dataContext.ResPartnerMapUserEntities.FirstOrDefaultAsync(
            x => x.UserId == userId &&
            x.ResPartnerId != resPartnerId && 
            x.ApplicationId == applicationId);

    }

    public async Task<IEnumerable<Guid>> GetUserIdsByResPartnerAsync(Guid applicationId, Guid resPartnerId)
    {
        return (
            _dataContext.ResPartnerMapUserEntities.Where(x => x.ResPartnerId == resPartnerId && x.ApplicationId == applicationId)
            .Select(x => x.UserId).ToList()
        );
    }

    public async Task<IEnumerable<Guid>> DeleteUsersByResPartnerAsync(Guid applicationId, Guid resPartnerId, IEnumerable<Guid> userIds)
    {
        var query = _dataContext.ResPartnerMapUserEntities.Where(
            x => x.ResPartnerId == resPartnerId &&
            x.ApplicationId == applicationId &&
            userIds.Contains(x.UserId)
        );

        // The ids are captured before removal, because once the rows are deleted and saved the
        // same query matches nothing.
        var deletedUserIds = query.Select(x => x.UserId).ToList();
        _dataContext.RemoveRange(query);
        await _dataContext.SaveChangesAsync();
        return deletedUserIds;
    }

    public async Task<IEnumerable<Guid>> DeleteUsersByResPartnerAsync(Guid applicationId, IEnumerable<Guid> resPartnerIds)
    {
        var query = _dataContext.ResPartnerMapUserEntities.Where(
            x => resPartnerIds.Contains(x.ResPartnerId) &&
            x.ApplicationId == applicationId
        );

        // The list holds one id per removed row, so a user linked to several of the listed
        // partners appears more than once. An empty partner list matches no rows.
        var deletedUserIds = query.Select(x => x.UserId).ToList();
        _dataContext.RemoveRange(query);
        await _dataContext.SaveChangesAsync();
        return deletedUserIds;
    }

    public async Task<IEnumerable<Guid>> DeleteUsersByResPartnerAsync(Guid applicationId, Guid resPartnerId)
    {
        return await DeleteUsersByResPartnerAsync(applicationId, new Guid[] { resPartnerId });
    }
}
