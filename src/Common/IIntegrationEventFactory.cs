/*
 * Turns an outbox row back into an integration event; AvailableTypes lists type names.
 */
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;

namespace LANBERO.Application.Common;

public interface IIntegrationEventFactory
{
    IntegrationEvent Create(IntegrationOutBox integrationEvent);

    List<string> AvailableTypes { get; }
}
