/*
 * Publishes a single audit event on the message bus for a batch of deleted partners, carrying the
 * DELETED action, the acting user, the current UTC time and a fresh event id. Ids and names of the
 * whole batch are packed into one record rather than one event per partner. Any failure inside the
 * try is logged, not rethrown.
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
    public class LogRespartnerAfterDeletedInterceptor : IRespartnerAfterDeletedInterceptor
    {
        private readonly IBusPublisher _publisher;
        private readonly ILogger<LogRespartnerAfterDeletedInterceptor> _logger;

        /// <summary>
        /// Unlike the other interceptors, this Order has a setter, so the 99 set here can be
        /// replaced after construction.
        /// </summary>
        public int Order { get; set; } = 99;
        public LogRespartnerAfterDeletedInterceptor(IBusPublisher publisher, ILogger<LogRespartnerAfterDeletedInterceptor> logger)
        {
            _publisher = publisher;
            _logger = logger;
        }

        public async Task Intercept(Guid applicationId, IEnumerable<ResPartnerEntity> resPartners, RequestUser actor)
        {
            try
            {
                // Contacts named A and B give DeletePartner-style text DeleteResPartner[A,B]; an
                // empty batch still publishes, with an empty id list.
                var mesageLogging = new LogTrackingCreateEvent(applicationId, Guid.NewGuid(), "ResPartner", actor.UserId,
                          "ResPartner", ActionEvent.DELETED,
                          "ResPartnerEntity", string.Join(",", resPartners.Select(x => x.Id.ToString())),
                          "DeleteResPartner[" + string.Join(",", resPartners.Select(x => x.Name)) + "]",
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
