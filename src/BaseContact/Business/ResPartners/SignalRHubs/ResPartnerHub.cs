/*
 * Declares the partner SignalR hub, which passes a user connection manager and an authentication
 * request to its base hub and adds only a name constant shared with the broadcaster.
 */
using Microsoft.AspNetCore.SignalR;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.SignalRUtils;

namespace GALREVAN.BaseContact.Business.ResPartners.SignalRHubs
{
    public class ResPartnerHub : UserManagerBaseHub
    {
        public const string HubName = SignalRConstants.ResPartnerHubName;

        public ResPartnerHub(IUserConnectionManager userConnectionManager, IAuthenticationRequest authenticationRequest) : base(userConnectionManager, authenticationRequest)
        {
        }
    }
}
