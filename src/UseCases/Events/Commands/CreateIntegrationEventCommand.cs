using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Requests;
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;

namespace LANBERO.Application.UseCases.Events.Commands;

public class CreateIntegrationEventCommand : IRequest
{
    public required DomainEvent Event { get; set; }

    public class CreateIntegrationEventCommandHandler(IUnitOfWork unitOfWork, IIntegrationEventMapper integrationEventMapper)
        : BaseRequestHandler<CreateIntegrationEventCommand, IntegrationOutBox>(
            unitOfWork)
    {
        protected override async Task HandleRequest(CreateIntegrationEventCommand request, CancellationToken cancellationToken)
        {
            // One domain event may map to several outbox rows, or to none.
            var events = integrationEventMapper.Map([request.Event]);
            // An event that maps to nothing has nothing to store.
            if (events.Count == 0) return;

            await repository.AddRange(events);
            
            // Saves and throws if the save fails or writes no rows.
            await new Domain.ValueObjects.Result<bool>().For(unitOfWork, true);
        }
    }

}
