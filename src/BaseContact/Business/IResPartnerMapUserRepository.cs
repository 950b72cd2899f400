/*
 * Declares storage for the links between partners and users within an application. It reads a
 * partner's linked user ids, adds links, finds a link to another partner and removes links by
 * user, by partner set or by one partner. In the shown implementation, deletions return the user
 * ids whose links were removed.
 */
using GALREVAN.BaseService.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business;

public interface IResPartnerMapUserRepository
{
    Task<IEnumerable<Guid>> GetUserIdsByResPartnerAsync(Guid applicationId, Guid resPartnerId);
    Task<IEnumerable<Guid>> AddUsersByResPartnerAsync(Guid applicationId, Guid resPartnerId, IEnumerable<Guid> userIds);

    /// <summary>
    /// Finds a link of the user to a partner other than resPartnerId.
    /// </summary>
    Task<ResPartnerMapUserEntity?> FindUserInOtherResPartnerAsync(Guid applicationId, Guid resPartnerId, Guid userId);
    Task<IEnumerable<Guid>> DeleteUsersByResPartnerAsync(Guid applicationId, Guid resPartnerId, IEnumerable<Guid> userIds);
    Task<IEnumerable<Guid>> DeleteUsersByResPartnerAsync(Guid applicationId, IEnumerable<Guid> resPartnerIds);
    Task<IEnumerable<Guid>> DeleteUsersByResPartnerAsync(Guid applicationId, Guid resPartnerId);
}
