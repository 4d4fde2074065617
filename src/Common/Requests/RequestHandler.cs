/*
 * Handler base for requests with a response: it fetches the TDomain repository once from the unit
 * of work, forwards Handle to HandleRequest, and disposes that repository when the handler itself
 * is disposed.
 */
using MediatR;
using LANBERO.Domain.Common;

namespace LANBERO.Application.Common.Requests;

public abstract class RequestHandler<TRequest, TDomain, TResponse> : IRequestHandler<TRequest, TResponse>, IDisposable
    where TRequest : IRequest<TResponse> where TDomain : DomainEntity
{
    protected readonly IRepository<TDomain> repository;

    protected readonly IUnitOfWork unitOfWork;

    private bool disposedValue;

    protected abstract Task<TResponse> HandleRequest(TRequest request, CancellationToken cancellationToken);

    public RequestHandler(IUnitOfWork unitOfWork)
    {
        this.unitOfWork = unitOfWork;
        this.repository = unitOfWork.GetRepository<TDomain>();
    }

    public Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken)
    {
        return HandleRequest(request, cancellationToken);
    }

    protected virtual void Dispose(bool disposing)
    {
        // disposedValue turns repeat Dispose calls into no-ops; only the repository is disposed,
        // and the unit of work is not disposed here.
        if (!this.disposedValue)
        {
            if (disposing)
            {
                this.repository.Dispose();
            }

            this.disposedValue = true;
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
