/*
 * Marker event that IntegrationEventMapper.Map drops instead of writing to the outbox.
 */
using LANBERO.Domain.Common;

namespace LANBERO.Application.Common.Events;

public class EmptyEvent : IntegrationEvent
{
}
