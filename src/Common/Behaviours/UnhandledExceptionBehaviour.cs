/*
 * Pipeline step that wraps each handler call, logs any exception with the request type's simple
 * name and the request object, then rethrows it with a bare throw so callers and outer behaviours
 * see the original exception and stack trace.
 */
using MediatR;
using Microsoft.Extensions.Logging;

namespace LANBERO.Application.Common.Behaviours;

public class UnhandledExceptionBehaviour<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
{
    private readonly ILogger<TRequest> _logger;

    public UnhandledExceptionBehaviour(ILogger<TRequest> logger)
    {
        _logger = logger;
    }

    public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next,
        CancellationToken cancellationToken)
    {
        try
        {
            return await next();
        }
        catch (Exception _exception)
        {
            var requestName = typeof(TRequest).Name;

            _logger.LogError(_exception, "CleanArchitecture Request: Unhandled Exception for Request {Name} {@Request}",
                requestName, request);
            throw;
        }
    }
}
