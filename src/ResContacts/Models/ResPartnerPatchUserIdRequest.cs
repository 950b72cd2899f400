using GALREVAN.Identity.Models.UserModels;

namespace GALREVAN.ResContacts.Models;

/// <summary>
/// The user a partner is linked to, and that user's details; null clears them.
/// </summary>
public class ResPartnerPatchUserIdRequest
{
    public Guid? UserId { get; set; }
    public UserBaseModel? UserInfo { get; set; }
}
