/*
 * Handler base for requests without a response that still need a repository: the TDomain
 * repository is fetched once from the unit of work and disposed along with the handler.
 */
using MediatR;
using LANBERO.Domain.Common;

namespace LANBERO.Application.Common.Requests;

public abstract class RequestHandler<TRequest, TDomain> : IRequestHandler<TRequest>, IDisposable
    where TRequest : IRequest where TDomain : DomainEntity
{
    protected readonly IRepository<TDomain> repository;

    protected readonly IUnitOfWork unitOfWork;

    private bool disposedValue;

    protected abstract Task HandleRequest(TRequest request, CancellationToken cancellationToken);

    public RequestHandler(IUnitOfWork unitOfWork)
    {
        this.unitOfWork = unitOfWork;
        this.repository = unitOfWork.GetRepository<TDomain>();
    }

    public Task Handle(TRequest request, CancellationToken cancellationToken)
    {
        return HandleRequest(request, cancellationToken);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Dispose(true), called from Dispose, releases the repository; Dispose(false) only sets
        // the flag, and any later call returns at once.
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
