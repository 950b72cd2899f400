/*
 * Binds the generic broadcaster base to the partner entity and its hub. It adds no members of its
 * own, so its behaviour is whatever BroadcasterBase does with the hub name, hub context and
 * connection manager passed to it.
 */
using Microsoft.AspNetCore.SignalR;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.SignalRUtils;

namespace GALREVAN.BaseContact.Business.ResPartners.SignalRHubs
{
    /// <summary>
    /// Pushes partner changes to connected users through ResPartnerHub under SignalRConstants.ResPartnerHubName.
    /// </summary>
    public class ResPartnerBroadcaster : BroadcasterBase<ResPartnerEntity, ResPartnerHub>, IBroadcaster<ResPartnerEntity>
    {
        public ResPartnerBroadcaster(IHubContext<ResPartnerHub> respartnerHubContext, IUserConnectionManager userConnectionManager) 
            : base(SignalRConstants.ResPartnerHubName, respartnerHubContext, userConnectionManager)
        {
        }
    }
}
