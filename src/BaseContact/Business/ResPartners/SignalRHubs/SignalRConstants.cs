namespace GALREVAN.BaseContact.Business.ResPartners.SignalRHubs
{
    public class SignalRConstants
    {
        /// <summary>
        /// Has to match ResPartnerHub.HubName, or broadcasts target a hub name nobody joined.
        /// </summary>
        public const string ResPartnerHubName = "resPartner";
    }
}
