/*
 * Base request that carries a JSON Patch document for a T, which must be a class with a
 * parameterless constructor.
 */
using Microsoft.AspNetCore.JsonPatch;

namespace LANBERO.Application.UseCases;

public abstract class PatchRequest<T> : OrganisationRequest
    where T : class, new()
{
    protected PatchRequest(JsonPatchDocument<T> patchDocument)
    {
        PatchDocument = patchDocument;
    }

    public required JsonPatchDocument<T> PatchDocument { get; set; }
}
