/*
 * Publishes a single audit event on the message bus for a batch of saved contacts, recorded with
 * the UPDATED action whether or not the contacts were new. The event carries the acting user, the
 * current UTC time and a fresh event id. Errors while building or publishing it are logged rather
 * than rethrown, so the caller never sees them.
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
    public class LogResContactAfterSavedInterceptor : IResContactAfterSavedInterceptor
    {
        private readonly IBusPublisher _publisher;
        private readonly ILogger<LogResContactAfterSavedInterceptor> _logger;

        public int Order { get; } = 99;
        public LogResContactAfterSavedInterceptor(IBusPublisher publisher, ILogger<LogResContactAfterSavedInterceptor> logger)
        {
            _publisher = publisher;
            _logger = logger;
        }

        public async Task Intercept(Guid applicationId, IEnumerable<ResContactEntity> resContacts, RequestUser actor)
        {
            try
            {
                // A null actor throws when UserId is read, but that exception is caught below like
                // a publish failure. Names join like ids, so contacts named A and B give
                // ModifyResContact[A,B].
                var mesageLogging = new LogTrackingCreateEvent(applicationId, Guid.NewGuid(), "ResContact", actor.UserId,
                            "ResContact", ActionEvent.UPDATED,
                            "ResContactEntity", string.Join(",", resContacts.Select(x => x.Id.ToString())),
                            "ModifyResContact[" + string.Join(",", resContacts.Select(x => x.Name)) + "]",
                            DateTime.UtcNow);

                await _publisher.PublishAsync(
                mesageLogging
                );
            }
            catch (Exception ex)
            {
                // The failed event is dropped after this entry, because the method neither retries
                // nor rethrows.
                _logger.LogError(ex, "Call logging service error");
            }

        }
    }
}
