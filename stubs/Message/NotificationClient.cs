// Stand-in for the product's notification service client (another server of the product, not
// reachable here): each notification sent is written to the log with its type, user and parameters.
using Furion.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenneVik.Message.Request;

namespace RenneVik.Message.Request
{
    /// <summary>A notification of a type (its template) to one user.</summary>
    public class SendTypeNotificationRequest
    {
        public long UserId { get; set; }
        public long ProjectId { get; set; }
        public int Type { get; set; }
        public DateTime SendDate { get; set; }
        public Dictionary<string, string> Params { get; set; }
        public Dictionary<string, string> Query { get; set; }
        public long TeamId { get; set; }
        public long CorpId { get; set; }
        public long OwnerId { get; set; }
    }
}

namespace RenneVik.Message.Client
{
    /// <summary>Sends notifications.</summary>
    public interface INotificationClient
    {
        Task<bool> SendAsync(SendTypeNotificationRequest request, CancellationToken cancellationToken = default);
    }

    /// <inheritdoc/>
    public class NotificationClient(ILogger<NotificationClient> logger) : INotificationClient, ITransient
    {
        public Task<bool> SendAsync(SendTypeNotificationRequest request, CancellationToken cancellationToken = default)
        {
            logger.LogInformation("Notification {Type} to user {UserId} in project {ProjectId}: {Params}", request.Type, request.UserId, request.ProjectId,
                string.Join(", ", (request.Params ?? new()).Select(p => $"{p.Key}={p.Value}")));
            return Task.FromResult(true);
        }
    }
}
