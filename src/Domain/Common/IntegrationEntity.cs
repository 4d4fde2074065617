namespace LANBERO.Domain.Common;

/// <summary>
/// Base of every stored entity; Id is its key.
/// </summary>
public abstract class IntegrationEntity
{
    public Guid Id { get; set; }
}
