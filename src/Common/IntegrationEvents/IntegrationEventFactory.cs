/*
 * Rebuilds integration events from outbox rows. The constructor indexes every type assignable to
 * IntegrationEvent in the given assemblies by its simple class name. Create looks up the row's
 * EventName and uses Newtonsoft to deserialize its JSON Data into that type.
 */
using Newtonsoft.Json;
using LANBERO.Domain.Common;
using System.Reflection;
using LANBERO.Domain.Entities;
using Utilities;

namespace LANBERO.Application.Common.IntegrationEvents;

class IntegrationEventFactory : IIntegrationEventFactory
{
    private readonly Dictionary<string, Type> _eventTypes;

    /// <summary>
    /// Types that share a simple name in different namespaces collapse to the first one found, so
    /// event class names must be unique across these assemblies.
    /// </summary>
    public IntegrationEventFactory(Assembly[] integrationEventAssembly)
    {
        var baseEventType = typeof(IntegrationEvent);

        // Create dictionary of all integration events
        _eventTypes = integrationEventAssembly.SelectMany(x => x.GetTypes()
                .Where(e => baseEventType.IsAssignableFrom(e))
            )
            .DistinctBy(d => d.Name)
            .ToDictionary(e => e.Name, e => e);
    }

    /// <summary>
    /// An EventName with no indexed type throws KeyNotFoundException from the dictionary indexer.
    /// </summary>
    public IntegrationEvent Create(IntegrationOutBox integrationEvent)
    {
        var type = _eventTypes[integrationEvent.EventName];
        var eventObject = JsonConvert.DeserializeObject(integrationEvent.Data, type, new JsonSerializerSettings()
        {
            ContractResolver = new JsonPrivateResolver()
        });

        return (IntegrationEvent)eventObject;
    }

    public List<string> AvailableTypes => _eventTypes.Keys.ToList();
}
