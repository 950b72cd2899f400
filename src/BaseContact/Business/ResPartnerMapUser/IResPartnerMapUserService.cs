/*
 * Declares how links between user ids and res partners are read, added and removed, each scoped by
 * an application id and returning user ids; deletes can target given users, one partner or several
 * partners.
 */
using GALREVAN.BaseService.Entities;


namespace GALREVAN.BaseContact.Business.ResPartnerMapUser;

public interface IResPartnerMapUserService
{
    Task<IEnumerable<Guid>> GetUserIdsByResPartner (Guid applicationId, Guid resPartnerId);

    Task<IEnumerable<Guid>> AddUsersToResPartner (Guid applicationId,Guid resPartnerId, IEnumerable<Guid> userIds);

    Task<IEnumerable<Guid>> DeleteUsersToResPartner(Guid applicationId, Guid resPartnerId, IEnumerable<Guid> userIds);

    Task<IEnumerable<Guid>> DeleteUsersToResPartner(Guid applicationId, List<Guid> resPartnerIds);

    Task<IEnumerable<Guid>> DeleteUsersToResPartner(Guid applicationId, Guid resPartnerId);



}
