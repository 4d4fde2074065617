using MediatR;
using Newtonsoft.Json;

namespace LANBERO.Domain.Common;

/// <summary>
/// Event published through MediatR once its outbox row is fetched. Id is the row's key; JsonProperty
/// lets any serializer, Hangfire's among them, restore it through the private setter.
/// </summary>
public abstract class IntegrationEvent : INotification
{
    [JsonProperty]
    public Guid Id { get; private set; } = Guid.NewGuid();

    public void SetId(Guid id)
    {
        Id = id;
    }
}
