/*
 * Obsolete MediatR handler base for requests with a response. It takes the TDomain repository from
 * the unit of work once, at construction, and forwards Handle to the subclass's HandleRequest,
 * which returns the response.
 */
using MediatR;
using LANBERO.Domain.Common;

namespace LANBERO.Application.Common.Requests;

[Obsolete("Use RequestHandler")]
public abstract class BaseRequestHandler<TRequest, TResponse, TDomain> : IRequestHandler<TRequest, TResponse>
    where TRequest : IRequest<TResponse> where TDomain : DomainEntity
{
    protected readonly IRepository<TDomain> repository;

    protected readonly IUnitOfWork unitOfWork;

    protected abstract Task<TResponse> HandleRequest(TRequest request, CancellationToken cancellationToken);

    public BaseRequestHandler(IUnitOfWork unitOfWork)
    {
        this.unitOfWork = unitOfWork;
        this.repository = unitOfWork.GetRepository<TDomain>();
    }

    public Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken)
    {
        return HandleRequest(request, cancellationToken);
    }
}
