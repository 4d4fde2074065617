/*
 * Turns domain events into outbox rows that are ready to publish. A subclass decides which
 * integration event each domain event becomes. Map drops nulls and EmptyEvent, serializes the rest
 * to JSON and stores the class's simple name as EventName. That name is the key
 * IntegrationEventFactory uses to find the type again.
 */
using System.Reflection;
using Newtonsoft.Json;
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Common.IntegrationEvents;

public abstract class IntegrationEventMapper : IIntegrationEventMapper
{
    protected abstract IntegrationEvent MapDomainEvent<T>(T domainEvent) where T : DomainEvent;

    public IntegrationEventMapper()
    {
        // GetAssemblies is virtual and called here, so an override runs before the subclass's own
        // constructor body and cannot rely on the subclass's fields.
        this.Factory = new IntegrationEventFactory(this.GetAssemblies());
    }

    public virtual Assembly[] GetAssemblies()
    {
        return new[]
        {
            this.GetType().Assembly,
            Assembly.GetExecutingAssembly(),
            Assembly.GetCallingAssembly(),
            Assembly.GetEntryAssembly()
        };
    }

    public IIntegrationEventFactory Factory { get; }

    public List<IntegrationOutBox> Map(params DomainEvent[] domainEvents)
    {
        return domainEvents.Select(e => MapDomainEvent(e))
            .Where(e => e is not null && e.GetType() != typeof(Events.EmptyEvent))
            .ToList()
            .Select(e => MapIntegrationEvent(e))
            .ToList();
    }

    private IntegrationOutBox MapIntegrationEvent(IntegrationEvent integrationEvent)
    {
        var data = JsonConvert.SerializeObject(integrationEvent);

        return new IntegrationOutBox(
            integrationEvent.Id,
            integrationEvent.GetType().Name,
            data)
        { EventStatus = EventStatus.Ready };
    }
}
