// Stand-in for the maker's shared framework (GALREVAN.Framework.Logging): the audit event that the
// interceptors publish.
namespace GALREVAN.Framework.Logging.Models.Enums
{
    public enum ActionEvent
    {
        UPDATED,
        DELETED
    }
}

namespace GALREVAN.Framework.Logging.Models.IntegrationEvents
{
    using GALREVAN.Framework.Logging.Models.Enums;

    public class LogTrackingCreateEvent
    {
        public LogTrackingCreateEvent(Guid applicationId, Guid id, string serviceName, Guid userId, string objectCode,
            ActionEvent action, string entityName, string entityIds, string description, DateTime createdOnDate)
        {
            ApplicationId = applicationId;
            Id = id;
            ServiceName = serviceName;
            UserId = userId;
            ObjectCode = objectCode;
            Action = action;
            EntityName = entityName;
            EntityIds = entityIds;
            Description = description;
            CreatedOnDate = createdOnDate;
        }

        public Guid ApplicationId { get; }
        public Guid Id { get; }
        public string ServiceName { get; }
        public Guid UserId { get; }
        public string ObjectCode { get; }
        public ActionEvent Action { get; }
        public string EntityName { get; }
        public string EntityIds { get; }
        public string Description { get; }
        public DateTime CreatedOnDate { get; }
    }
}
