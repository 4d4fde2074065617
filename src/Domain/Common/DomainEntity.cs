namespace LANBERO.Domain.Common;

/// <summary>
/// Entity that repositories and request handlers work with.
/// </summary>
public abstract class DomainEntity : IntegrationEntity
{
}
