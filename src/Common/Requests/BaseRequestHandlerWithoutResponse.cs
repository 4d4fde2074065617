/*
 * Obsolete handler base for requests with no response: it takes the TDomain repository once from
 * the injected unit of work and passes each request on to HandleRequest.
 */
using MediatR;
using LANBERO.Domain.Common;

namespace LANBERO.Application.Common.Requests;

[Obsolete("Use RequestHandler")]
public abstract class BaseRequestHandler<TRequest, TDomain> : IRequestHandler<TRequest>
    where TRequest : IRequest where TDomain : DomainEntity
{
    protected readonly IRepository<TDomain> repository;

    protected readonly IUnitOfWork unitOfWork;

    protected abstract Task HandleRequest(TRequest request, CancellationToken cancellationToken);

    public BaseRequestHandler(IUnitOfWork unitOfWork)
    {
        this.unitOfWork = unitOfWork;
        this.repository = unitOfWork.GetRepository<TDomain>();
    }

    public Task Handle(TRequest request, CancellationToken cancellationToken)
    {
        return HandleRequest(request, cancellationToken);
    }
}
