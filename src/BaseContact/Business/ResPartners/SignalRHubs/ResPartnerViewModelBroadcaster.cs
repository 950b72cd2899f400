/*
 * Broadcasts partner view models by handing the base broadcaster the hub name from
 * SignalRConstants, the hub context and the user connection manager; it declares no members of its
 * own, so its behavior comes from the base class.
 */
using Microsoft.AspNetCore.SignalR;
using GALREVAN.Framework.SignalRUtils;
using GALREVAN.ResContacts.Models;

namespace GALREVAN.BaseContact.Business.ResPartners.SignalRHubs
{
    public class ResPartnerViewModelBroadcaster : BroadcasterBase<ResPartnerViewModel, ResPartnerHub>, IBroadcaster<ResPartnerViewModel>
    {
        public ResPartnerViewModelBroadcaster(IHubContext<ResPartnerHub> respartnerHubContext, IUserConnectionManager userConnectionManager) : base(SignalRConstants.ResPartnerHubName, respartnerHubContext, userConnectionManager)
        {
        }
    }
}
