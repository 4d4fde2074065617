using LANBERO.Domain.Common;
using LANBERO.Shared.Enums;

namespace LANBERO.Domain.Entities;

/// <summary>
/// Outbox row: an integration event stored as JSON under its type name until it is published.
/// </summary>
public class IntegrationOutBox : DomainEntity
{
    public IntegrationOutBox(Guid id, string eventName, string data)
    {
        Id = id;
        EventName = eventName;
        Data = data;
        CreatedOn = DateTimeOffset.UtcNow;
    }

    public string EventName { get; set; }
    public int Attempts { get; set; }
    public string Data { get; set; }
    public bool Completed { get; set; }
    public DateTimeOffset CreatedOn { get; set; }
    public DateTimeOffset? LastAttemptOn { get; set; }
    public DateTimeOffset? LastModifiedOn { get; set; }
    public EventStatus EventStatus { get; set; }
    public long Version { get; set; }
}
