/*
 * Claims up to ten ready outbox rows in the database and rebuilds them as integration events for
 * dispatch. FetchPendingEvents runs behind a semaphore, opens its own service scope for the unit
 * of work and runs the claim batch from GetSql. It then walks the rows: completed rows are
 * deleted, rows that fail to rebuild go back to Ready with one more attempt, rows that map to an
 * EmptyEvent are marked done, and the rest are returned with the row Id set on the event. Any
 * exception is logged, and the events collected so far are still returned.
 */
using Microsoft.EntityFrameworkCore;
using System.Text;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Events;
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.HangFireEvents.Common.DataConnectors;

public class EventDataConnector(IServiceScopeFactory serviceScopeFactory,
    ILogger<EventDataConnector> logger)
{
    /// <summary>
    /// Lets one caller at a time into FetchPendingEvents on this instance; the connector is
    /// registered as transient, so separate instances do not share this semaphore.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public async Task<List<IntegrationEvent>> FetchPendingEvents()
    {
        List<IntegrationEvent> events = [];
        await _semaphore.WaitAsync();
        try
        {
           
            logger.LogInformation("Start Events searching");

            using IServiceScope scope = serviceScopeFactory.CreateScope();
            var unitOfWork = scope.ServiceProvider.GetRequiredService<IUnitOfWork>();

            var sql = GetSql();
            // The claim batch has already set EventStatus to 2 and committed before these rows
            // come back. Because they are read without tracking, a change reaches the database
            // only through the explicit Remove or Update calls below.
            var outBoxEvents = unitOfWork.QuerySqlAsync<IntegrationOutBox>(sql)
                .AsNoTracking()
                .ToList();

            logger.LogInformation($"Found {outBoxEvents.Count} Events");

            if (outBoxEvents.Count != 0)
            {
                var repository = unitOfWork.GetRepository<IntegrationOutBox>(false);

                var eventMapper = scope.ServiceProvider.GetRequiredService<IIntegrationEventMapper>();

                logger.LogInformation("Looping over events");

                foreach (var outBoxEvent in outBoxEvents)
                {
                    // Completed rows are removed and saved one at a time, separately from the
                    // single save after the loop.
                    if(outBoxEvent.Completed)
                    {
                        repository.Remove(outBoxEvent);
                        await unitOfWork.SaveChangesAsync();
                        continue;
                    }
                   
                    logger.LogInformation("Using Event Mapper " + eventMapper.GetType().FullName);
                   
                    var handlers = string.Join(", ", eventMapper.Factory.AvailableTypes);
                    
                    logger.LogInformation("Using available handlers " + handlers);

                    IntegrationEvent integrationEvent;
                    try
                    {
                        integrationEvent = eventMapper.Factory.Create(outBoxEvent);
                    }
                    catch (Exception ex)
                    {
                        // A row that cannot be rebuilt goes back to Ready with one more attempt, so
                        // the rest of the batch is still handled and the claim gives up on it after 10.
                        logger.LogError(ex, "Event {Id} could not be rebuilt", outBoxEvent.Id);
                        outBoxEvent.Attempts += 1;
                        outBoxEvent.EventStatus = EventStatus.Ready;
                        repository.Update(outBoxEvent);
                        continue;
                    }
                   
                    logger.LogInformation("Event has been mapped to " + integrationEvent?.GetType().FullName);

                    // An EmptyEvent is marked Completed and Success in the row and is not returned
                    // for dispatch.
                    if (integrationEvent is EmptyEvent)
                    {
                        outBoxEvent.Completed = true;
                        outBoxEvent.EventStatus = EventStatus.Success;
                        repository.Update(outBoxEvent);
                        continue;
                    }

                    integrationEvent.SetId(outBoxEvent.Id);

                    events.Add(integrationEvent);
                }

                // One save covers every Update made in the loop; if it throws, the catch only
                // logs, and the events already collected are still returned.
                await unitOfWork.SaveChangesAsync();
            }

        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Exception occured");

        }
        finally
        {
            logger.LogInformation("Finished fetching");

            _semaphore.Release();
           
            // A full garbage collection is forced after every fetch, including fetches that found
            // nothing.
            GC.Collect();
        }


        return events;
    }

    /// <summary>
    /// Builds a T-SQL batch that, in one transaction under an exclusive table lock, sets
    /// EventStatus to 2 on at most ten rows whose EventStatus is 1 and whose Attempts is 9 or less.
    /// It copies the updated rows through OUTPUT into a table variable, commits, and then selects
    /// them. For example, a row at Attempts 9 can still be claimed, while a row at 10 never is. TOP
    /// without ORDER BY picks no particular ten rows. SET NOCOUNT ON keeps the UPDATE's row-count
    /// message out of the results.
    /// </summary>
    private static string GetSql()
    {
        StringBuilder sb = new();
        sb.AppendLine("SET NOCOUNT ON;");
        sb.AppendLine("DECLARE @SelectedEvents TABLE (Id uniqueidentifier, EventName nvarchar(200), Attempts int, [Data] nvarchar(500), Completed bit, CreatedOn datetimeoffset(3), LastAttemptOn datetimeoffset(3), LastModifiedOn datetimeoffset(3), EventStatus int,Version bigint );");
        sb.AppendLine("BEGIN TRANSACTION");

        sb.AppendLine("UPDATE TOP(10) OutBoxIntegrationEvents WITH(TABLOCKX, UPDLOCK)");
        sb.AppendLine("SET EventStatus = 2");
        sb.AppendLine("OUTPUT");
        sb.AppendLine("INSERTED.Id, INSERTED.EventName, INSERTED.Attempts, INSERTED.[Data], INSERTED.Completed, INSERTED.CreatedOn, INSERTED.LastAttemptOn, INSERTED.LastModifiedOn, INSERTED.EventStatus, INSERTED.Version");
        sb.AppendLine("INTO @SelectedEvents");
        sb.AppendLine("WHERE EventStatus = 1 and Attempts <= 9");
        sb.AppendLine("COMMIT;");
        sb.AppendLine("SELECT * from @SelectedEvents");
        sb.AppendLine("");
        sb.AppendLine("");

        return sb.ToString();
    }
}
