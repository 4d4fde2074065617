/*
 * Publishes one stored integration event through MediatR and records the outcome on its outbox
 * row. HandleAsync opens its own DI scope, loads the row by the event's Id, counts the attempt and
 * publishes. It then marks the row Completed, or sets it back to Ready on failure. The inner
 * finally block stamps the attempt time and saves in both cases. Errors from loading or saving are
 * logged and swallowed, so the caller never sees an exception.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LANBERO.Application.HangFireEvents;
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;
using LANBERO.Shared.Enums;
using IntegrationEvent = LANBERO.Domain.Common.IntegrationEvent;

namespace LANBERO.Application.Common.EventBus;

public class EventManager
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<EventManager> _logger;
    private IPublisher _publisher;

    public EventManager(IServiceProvider serviceProvider, ILogger<EventManager> logger,
        IPublisher publisher)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
        this._publisher = publisher;
    }

    [SingleThreadPerJobIdFilter]
    public async Task HandleAsync<T>(T @event) where T : IntegrationEvent
    {
        // The unit of work and the outbox row it tracks live only for this run and are released
        // when the using block ends.
        using (var scope = _serviceProvider.CreateScope())
        {
            try
            {
                var statusManager = scope.ServiceProvider.GetRequiredService<IUnitOfWork>();

                var outBox = await statusManager.GetRepository<IntegrationOutBox>().SingleAsync(@event.Id);
                // With no outbox row for this Id there is nothing to record, so the event is not
                // published at all.
                if (outBox is null) return;

                try
                {
                    // Handling event
                    outBox.Attempts += 1;

                    _logger.LogInformation("Publishing event: {@Event} -", @event.GetType().Name);

                    // Completed is set only after Publish returns; an exception from any handler
                    // jumps to the catch below with the attempt already counted.
                    await _publisher.Publish(@event);

                    outBox.Completed = true;
                    outBox.EventStatus = EventStatus.Completed;
                }
                catch (Exception ex)
                {
                    // A failed publish is logged and the row goes back to Ready, so the claim takes
                    // it again until its attempts run out; the attempt is saved in the finally block.
                    _logger.LogError(ex, "Publishing event {Id} failed", @event.Id);
                    outBox.Completed = false;
                    outBox.EventStatus = EventStatus.Ready;
                }
                finally
                {
                    outBox.LastAttemptOn = DateTimeOffset.UtcNow;

                    statusManager.GetRepository<IntegrationOutBox>().Update(outBox);
                    await statusManager.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error handling integration event - {Exception}", ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
        }
    }
}
