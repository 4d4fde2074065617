namespace LANBERO.Domain.Common;

/// <summary>
/// Something that happened in the domain; a mapper turns it into integration events.
/// </summary>
public abstract class DomainEvent
{
}
