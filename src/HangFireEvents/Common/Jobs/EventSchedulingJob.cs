/*
 * A recurring Hangfire job that asks EventDataConnector for a batch of claimed events and enqueues
 * one background job for each event, which calls EventManager.HandleAsync with that event. This
 * job does no event handling itself; the per-event jobs run separately from it.
 */
using Hangfire;
using MediatR;
using System.Text.Json;
using LANBERO.Application.Common.EventBus;
using LANBERO.Application.Common.Events;
using LANBERO.Application.HangFireEvents.Common.DataConnectors;
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.HangFireEvents.Common.Jobs;

public class EventSchedulingJob
{
    /// <summary>
    /// HangFire.cs uses this id to register the recurring job and to trigger it.
    /// </summary>
    public const string JobId = "EventSchedulingJob";

    private readonly EventDataConnector eventDataConnector;
    private readonly IBackgroundJobClient backgroundJobClient;
    private readonly EventManager eventManager;
    private readonly IPublisher publisher;
    private readonly ILogger<EventSchedulingJob> logger;
    public EventSchedulingJob(EventDataConnector eventDataConnector, IBackgroundJobClient backgroundJobClient, EventManager eventManager,
        ILogger<EventSchedulingJob> logger)
    {
        this.eventDataConnector = eventDataConnector;
        this.backgroundJobClient = backgroundJobClient;
        this.eventManager = eventManager;
     
        this.logger = logger;
    }

    public async Task HandleJobAsync()
    {
       
        logger.LogInformation("Running Hangfire job");

        var events = await eventDataConnector.FetchPendingEvents();

        foreach (IntegrationEvent integratedEvent in events)
        {
            logger.LogInformation("Enquing job for " + integratedEvent.GetType().FullName);
            // The static BackgroundJob.Enqueue is used, so Hangfire serializes the event into job
            // storage as an argument and resolves EventManager when the job runs.
            BackgroundJob.Enqueue(() => eventManager.HandleAsync(integratedEvent));
        }
    }
}
