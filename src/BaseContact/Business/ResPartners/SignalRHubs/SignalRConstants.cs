namespace GALREVAN.BaseContact.Business.ResPartners.SignalRHubs
{
    public class SignalRConstants
    {
        /// <summary>
        /// The name of ResPartnerHub, which both broadcasters address.
        /// </summary>
        public const string ResPartnerHubName = "resPartner";
    }
}
