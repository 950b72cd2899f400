/*
 * Wraps the link repository and rejects adding a user who is already linked to a different partner
 * in the same application. Reads and deletions pass straight through to the repository. Only
 * adding does extra work, and it consults IUserService to name the conflicting user in the error.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Identity.Business;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResPartnerMapUser;

public class ResPartnerMapUserService : GALREVAN.BaseContact.Business.IResPartnerMapUserService
{
    private readonly IResPartnerMapUserRepository _resPartnerMapUserRepository;
    private readonly IUserService _userService;

    public ResPartnerMapUserService(
        IResPartnerMapUserRepository resPartnerMapUserRepository,
        IUserService userService
        )
    {
        _resPartnerMapUserRepository = resPartnerMapUserRepository;
        _userService = userService;
    }

    public async Task<IEnumerable<Guid>> AddUsersByResPartnerAsync(Guid applicationId, Guid resPartnerId, IEnumerable<Guid> userIds)
    {
        // Every id is checked before anything is written, so one conflict stops the whole batch
        // with no rows added. The checks run one query per id, in input order.
        foreach (var userId in userIds)
        {
            if (await _resPartnerMapUserRepository.FindUserInOtherResPartnerAsync(applicationId, resPartnerId, userId) != null)
            {
                var user =await _userService.FindAsync(applicationId, userId);
                // The message is "UserUsed" followed directly by the user name, or by the raw id
                // when the user cannot be found.
                throw new ArgumentException("UserUsed" + (user?.UserName ?? userId.ToString()));
            }
        }

        // Ids already linked to this same partner pass the check above. The repository then skips
        // them, so they are missing from the returned list.
        return await _resPartnerMapUserRepository.AddUsersByResPartnerAsync(applicationId, resPartnerId, userIds);
    }

    public async Task<IEnumerable<Guid>> DeleteUsersByResPartnerAsync(Guid applicationId, Guid resPartnerId, IEnumerable<Guid> userIds)
    {
        return await _resPartnerMapUserRepository.DeleteUsersByResPartnerAsync(applicationId, resPartnerId, userIds);
    }

    public async Task<IEnumerable<Guid>> DeleteUsersByResPartnerAsync(Guid applicationId, IEnumerable<Guid> resPartnerIds)
    {
        return await _resPartnerMapUserRepository.DeleteUsersByResPartnerAsync(applicationId, resPartnerIds);
    }

    public async Task<IEnumerable<Guid>> DeleteUsersByResPartnerAsync(Guid applicationId, Guid resPartnerId)
    {
        return await _resPartnerMapUserRepository.DeleteUsersByResPartnerAsync(applicationId, resPartnerId);
    }

    public async Task<IEnumerable<Guid>> GetUserIdsByResPartnerAsync(Guid applicationId, Guid resPartnerId)
    {
        return await _resPartnerMapUserRepository.GetUserIdsByResPartnerAsync(applicationId, resPartnerId);
    }
}
