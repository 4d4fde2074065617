/*
 * Maps every domain event to EmptyEvent, which the base Map drops, so no outbox rows result.
 */
using LANBERO.Application.Common.IntegrationEvents;
using LANBERO.Domain.Common;

namespace LANBERO.Application.Common.EventMappers;

public class ApplicationIntegrationEventMapper : IntegrationEventMapper
{
    protected override IntegrationEvent MapDomainEvent<T>(T domainEvent)
    {
        return new Events.EmptyEvent();
    }
}
