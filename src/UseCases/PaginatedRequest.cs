/*
 * Base paged request that defaults to page 1, size 10 and an empty filter, plus a validator base
 * that rejects a PageNumber or PageSize below 1.
 */
using FluentValidation;

namespace LANBERO.Application.UseCases;

public abstract class PaginatedRequest :
    OrganisationRequest
{
    public int PageNumber { get; init; } = 1;
    public int PageSize { get; init; } = 10;
    public string Filter { get; set; } = string.Empty;
}

public abstract class PaginatedRequestValidation<T> :
    AbstractValidator<T> where T : PaginatedRequest
{
    public PaginatedRequestValidation()
    {
        RuleFor(x => x.PageNumber)
            .GreaterThanOrEqualTo(1)
            .WithMessage("PageNumber at least greater than or equal to 1.");

        // Only a lower bound is checked here; a validator does not limit how large PageSize can
        // be.
        RuleFor(x => x.PageSize)
            .GreaterThanOrEqualTo(1)
            .WithMessage("PageSize at least greater than or equal to 1.");
    }
}
