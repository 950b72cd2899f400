using GALREVAN.Framework.Entities;

namespace GALREVAN.BaseService.Entities;

/// <summary>
/// A link between a partner and a user.
/// </summary>
public class ResPartnerMapUserEntity : BaseIdEntity
{
    public Guid ResPartnerId { get; set; }
    public Guid UserId { get; set; }
}
