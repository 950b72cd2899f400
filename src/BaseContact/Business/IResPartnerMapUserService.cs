/*
 * Declares the service operations on partner-user links and mirrors the repository's read, add and
 * delete methods. It leaves out the other-partner lookup, which the service uses internally to
 * reject additions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business;

public interface IResPartnerMapUserService
{
    Task<IEnumerable<Guid>> GetUserIdsByResPartnerAsync(Guid applicationId, Guid resPartnerId);
    Task<IEnumerable<Guid>> AddUsersByResPartnerAsync(Guid applicationId, Guid resPartnerId, IEnumerable<Guid> userIds);
    Task<IEnumerable<Guid>> DeleteUsersByResPartnerAsync(Guid applicationId, Guid resPartnerId, IEnumerable<Guid> userIds);
    Task<IEnumerable<Guid>> DeleteUsersByResPartnerAsync(Guid applicationId, IEnumerable<Guid> resPartnerIds);
    Task<IEnumerable<Guid>> DeleteUsersByResPartnerAsync(Guid applicationId, Guid resPartnerId); 
}
