/*
 * Handler base for requests with neither a response nor a repository; it takes no dependencies and
 * simply forwards Handle to HandleRequest.
 */
using MediatR;

namespace LANBERO.Application.Common.Requests;

public abstract class RequestHandler<TRequest> : IRequestHandler<TRequest> where TRequest : IRequest
{
    protected abstract Task HandleRequest(TRequest request, CancellationToken cancellationToken);

    protected RequestHandler()
    {
    }

    public Task Handle(TRequest request, CancellationToken cancellationToken)
    {
        return this.HandleRequest(request, cancellationToken);
    }
}
