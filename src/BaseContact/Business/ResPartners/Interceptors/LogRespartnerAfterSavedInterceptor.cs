/*
 * Publishes a single audit event on the message bus for a batch of saved partners, marked with the
 * UPDATED action together with the acting user, the current UTC time and a fresh event id.
 * Building and publishing sit inside one try, so a failure in either step is only logged and the
 * caller continues.
 */
using Convey.MessageBrokers;
using Microsoft.Extensions.Logging;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.Framework.Business;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.Logging.Models.Enums;
using GALREVAN.Framework.Logging.Models.IntegrationEvents;

namespace GALREVAN.BaseContact.Business.ResPartners.Interceptors
{
    public class LogRespartnerAfterSavedInterceptor : IRespartnerAfterSavedInterceptor
    {
        private readonly IBusPublisher _publisher;
        private readonly ILogger<LogRespartnerAfterSavedInterceptor> _logger;

        public int Order { get; } = 99;
        public LogRespartnerAfterSavedInterceptor(IBusPublisher publisher, ILogger<LogRespartnerAfterSavedInterceptor> logger)
        {
            _publisher = publisher;
            _logger = logger;
        }

        public async Task Intercept(Guid applicationId, IEnumerable<ResPartnerEntity> resPartners, RequestUser actor)
        {
            try
            {
                // Ids and names are comma-joined in the order the batch supplies them, so partners
                // named A and B give ModifyResPartner[A,B]; a name containing a comma is not
                // escaped, which makes it indistinguishable from two names.
                var mesageLogging = new LogTrackingCreateEvent(applicationId, Guid.NewGuid(), "ResPartner", actor.UserId,
                            "ResPartner", ActionEvent.UPDATED,
                            "ResPartnerEntity", string.Join(",", resPartners.Select(x => x.Id.ToString())),
                            "ModifyResPartner[" + string.Join(",", resPartners.Select(x => x.Name)) + "]",
                            DateTime.UtcNow);

                await _publisher.PublishAsync(
                mesageLogging
                );
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Call logging service error");
            }

        }
    }
}
