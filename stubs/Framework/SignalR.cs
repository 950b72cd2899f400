// Stand-in for the maker's shared framework (GALREVAN.Framework.SignalRUtils and ApiUtils): the hub
// and broadcaster base types. Nothing in this module calls more of them than their constructors.
using GALREVAN.Framework.ApiUtils.Authentication;
using Microsoft.AspNetCore.SignalR;

namespace GALREVAN.Framework.ApiUtils.Authentication
{
    public interface IAuthenticationRequest
    {
    }
}

namespace GALREVAN.Framework.SignalRUtils
{
    public interface IUserConnectionManager
    {
    }

    public interface IBroadcaster<T>
    {
    }

    public abstract class UserManagerBaseHub : Hub
    {
        protected UserManagerBaseHub(IUserConnectionManager userConnectionManager, IAuthenticationRequest authenticationRequest)
        {
        }
    }

    public abstract class BroadcasterBase<T, THub> where THub : Hub
    {
        protected BroadcasterBase(string hubName, IHubContext<THub> hubContext, IUserConnectionManager userConnectionManager)
        {
        }
    }
}
