/*
 * Base for requests that carry an optional OrgId Guid, which is null when it is not given.
 */
namespace LANBERO.Application.UseCases;

public abstract class OrganisationRequest
{
    public Guid? OrgId { get; set; }
}
