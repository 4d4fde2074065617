/*
 * Maps domain events to outbox rows and exposes the factory that rebuilds events from those rows.
 */
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;

namespace LANBERO.Application.Common;

public interface IIntegrationEventMapper
{
    IIntegrationEventFactory Factory { get; }

    List<IntegrationOutBox> Map(params DomainEvent[] domainEvents);
}
