/*
 * Publishes a single audit event on the message bus for a batch of deleted contacts, tagged with
 * the DELETED action, the acting user and the current UTC time. Each call gets a fresh event id.
 * An exception raised while building or publishing the event is logged instead of rethrown, so the
 * task returned to the caller still completes normally.
 */
using Convey.MessageBrokers;
using Microsoft.Extensions.Logging;
using GALREVAN.BaseContact.Business.ResContact;
using GALREVAN.Framework.Business;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.Logging.Models.Enums;
using GALREVAN.Framework.Logging.Models.IntegrationEvents;

namespace GALREVAN.BaseContact.Business.ResContact.Interceptors
{
    public class LogResContactAfterDeletedInterceptor : IResContactAfterDeletedInterceptor
    {
        private readonly IBusPublisher _publisher;
        private readonly ILogger<LogResContactAfterDeletedInterceptor> _logger;

        public int Order { get; } = 99;
        public LogResContactAfterDeletedInterceptor(IBusPublisher publisher, ILogger<LogResContactAfterDeletedInterceptor> logger)
        {
            _publisher = publisher;
            _logger = logger;
        }

        public async Task Intercept(Guid applicationId, IEnumerable<ResContactEntity> resContacts, RequestUser actor)
        {
            try
            {
                // Ids and names are each comma-joined in input order, so contacts named A and B
                // give DeleteResContact[A,B]. The collection is enumerated twice, and an empty one
                // still publishes an event with no ids and empty brackets.
                var mesageLogging = new LogTrackingCreateEvent(applicationId, Guid.NewGuid(), "ResContact", actor.UserId,
                           "ResContact", ActionEvent.DELETED,
                           "ResContactEntity", string.Join(",", resContacts.Select(x => x.Id.ToString())),
                           "DeleteResContact[" + string.Join(",", resContacts.Select(x => x.Name)) + "]",
                           DateTime.UtcNow);

                await _publisher.PublishAsync(
                mesageLogging
                );
            }
            catch (Exception ex)
            {
                // Only this log entry records a lost audit event; nothing is retried.
                _logger.LogError(ex, "Call logging service error");
            }

        }
    }
}
