using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using AutoMapper;
using FluentValidation.Results;
using Hangfire;
using Hangfire.Client;
using Hangfire.Common;
using Hangfire.Server;
using Hangfire.States;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using LANBERO.Application.Common;
using LANBERO.Application.Common.EventBus;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Common.Extensions;
using LANBERO.Application.Common.Specifications;
using LANBERO.Application.HangFireEvents;
using LANBERO.Application.HangFireEvents.Common.DataConnectors;
using LANBERO.Application.HangFireEvents.Common.Jobs;
using LANBERO.Application.UseCases;
using LANBERO.Application.UseCases.Events.Commands;
using LANBERO.Domain.Entities;
using LANBERO.Domain.Exceptions;
using LANBERO.Domain.ValueObjects;
using LANBERO.Infrastructure;
using LANBERO.Shared.Enums;
using Xunit;

#pragma warning disable CS0618 // SpecificationEvaluator is marked obsolete

namespace Backend.Tests;

/// <summary>
/// Concrete types so the generic request and its validator can be built.
/// </summary>
public class Page : PaginatedRequest;

public class PageValidation : PaginatedRequestValidation<Page>;

public record RowName(string EventName);

[Collection("backend")]
public class BackendTests(BackendFixture fixture)
{
    private EventDataConnector Connector() => fixture.Events.Services.GetRequiredService<EventDataConnector>();

    [Fact]
    public async Task Start_serves_the_dashboard_and_the_job_only_with_events_on()
    {
        // The fixture removes the job after start, so the ids captured at start are checked.
        Assert.Contains(EventSchedulingJob.JobId, fixture.RecurringJobIdsAtStart);
        // The dashboard admits local requests only, and the test server's have no address.
        Assert.Equal(HttpStatusCode.Unauthorized, (await fixture.Events.CreateClient().GetAsync("/hangfire")).StatusCode);
        // With events off the dashboard route does not exist.
        Assert.Equal(HttpStatusCode.NotFound, (await fixture.Plain.CreateClient().GetAsync("/hangfire")).StatusCode);
    }

    [Fact]
    public async Task Record_stores_a_ready_row_named_after_the_event_and_none_for_a_dropped_one()
    {
        await fixture.Reset();

        await fixture.Send(new CreateIntegrationEventCommand { Event = new OrderPlaced("book") });

        var row = Assert.Single(await fixture.Rows());
        Assert.Equal((nameof(OrderPlacedIntegrationEvent), EventStatus.Ready), (row.EventName, row.EventStatus));
        // Data is the integration event as JSON.
        Assert.Contains("\"Name\":\"book\"", row.Data);

        await fixture.Send(new CreateIntegrationEventCommand { Event = new OrderPlaced("dropped") }, fixture.Plain);
        // With events off the command stores nothing.
        Assert.Empty(await fixture.Rows(fixture.Plain));
    }

    [Fact]
    public async Task Pipeline_logs_and_rethrows_when_the_request_fails()
    {
        // The caller's mapper cannot map a missing event.
        var thrown = await Assert.ThrowsAsync<NullReferenceException>(() =>
            fixture.Send(new CreateIntegrationEventCommand { Event = null! }));

        // The error is logged under the request type's full name.
        var logged = Assert.Single(fixture.Logs.Errors, e => e.Category == typeof(CreateIntegrationEventCommand).FullName);
        Assert.Same(thrown, logged.Exception);
    }

    [Fact]
    public async Task Claim_returns_ready_events_with_their_row_ids_and_marks_the_rows()
    {
        await fixture.Reset();
        var ready = fixture.Row("ready");
        var tired = fixture.Row("tired", attempts: 10);
        var empty = new IntegrationOutBox(Guid.NewGuid(), "EmptyEvent", "{}") { EventStatus = EventStatus.Ready };
        var unknown = new IntegrationOutBox(Guid.NewGuid(), "RenamedEvent", "{}") { EventStatus = EventStatus.Ready };
        await fixture.Add(unknown, ready, tired, empty);

        var claimed = Assert.IsType<OrderPlacedIntegrationEvent>(Assert.Single(await Connector().FetchPendingEvents()));

        Assert.Equal((ready.Id, "ready"), (claimed.Id, claimed.Name));
        var rows = (await fixture.Rows()).ToDictionary(r => r.Id);
        Assert.Equal(EventStatus.Processing, rows[ready.Id].EventStatus);
        // Ten attempts leave the row untouched: it is neither claimed nor completed.
        Assert.Equal((false, EventStatus.Ready), (rows[tired.Id].Completed, rows[tired.Id].EventStatus));
        // EmptyEvent with "{}" is finished without being returned.
        Assert.Equal((true, EventStatus.Success), (rows[empty.Id].Completed, rows[empty.Id].EventStatus));
        // An unmapped name stays Ready, but the attempt is counted.
        Assert.Equal((EventStatus.Ready, 1), (rows[unknown.Id].EventStatus, rows[unknown.Id].Attempts));

        await fixture.Reset();
        // Eleven ready rows: one claim takes ten and the next takes the one left, since claimed
        // rows turn Processing.
        await fixture.Add(Enumerable.Range(0, 11).Select(i => fixture.Row($"batch {i}")).ToArray());
        Assert.Equal(10, (await Connector().FetchPendingEvents()).Count);
        Assert.Single(await Connector().FetchPendingEvents());
    }

    [Fact]
    public async Task Job_queues_each_fetched_event_and_the_queued_job_publishes_it()
    {
        await fixture.Reset();
        await fixture.Send(new CreateIntegrationEventCommand { Event = new OrderPlaced("first") });
        await fixture.Send(new CreateIntegrationEventCommand { Event = new OrderPlaced("second") });

        // On Hangfire's one worker, as the recurring job runs: the queued jobs wait until it ends.
        BackgroundJob.Enqueue<EventSchedulingJob>(job => job.HandleJobAsync());

        // Rows().Result blocks inside the poll because WaitUntil takes a synchronous condition.
        BackendFixture.WaitUntil(() => fixture.Rows().Result.All(r => r.Completed));
        foreach (var row in await fixture.Rows())
        {
            Assert.Equal((EventStatus.Completed, 1), (row.EventStatus, row.Attempts));
            // Matched by Id because Received holds events from every test.
            Assert.Single(OrderPlacedHandler.Received, e => e.Id == row.Id);
        }
    }

    [Fact]
    public async Task Publish_saves_the_attempt_whether_or_not_the_handler_succeeds()
    {
        await fixture.Reset();
        var ok = fixture.Row("ok");
        var failing = fixture.Row("fail");
        // A failed publish puts a Processing row back to Ready.
        failing.EventStatus = EventStatus.Processing;
        await fixture.Add(ok, failing);
        var manager = fixture.Events.Services.GetRequiredService<EventManager>();
        // This event has no stored row, and the manager never passes it to the handler.
        var stray = OrderPlacedIntegrationEvent.For("stray");

        await manager.HandleAsync(fixture.Rebuild(ok));
        await manager.HandleAsync(fixture.Rebuild(failing));
        await manager.HandleAsync(stray);

        var rows = (await fixture.Rows()).ToDictionary(r => r.Id);
        Assert.Equal((true, EventStatus.Completed, 1), (rows[ok.Id].Completed, rows[ok.Id].EventStatus, rows[ok.Id].Attempts));
        Assert.Equal((false, EventStatus.Ready, 1), (rows[failing.Id].Completed, rows[failing.Id].EventStatus, rows[failing.Id].Attempts));
        Assert.NotNull(rows[failing.Id].LastAttemptOn);
        Assert.Contains(fixture.Logs.Errors, e => e.Exception?.Message == "handler failed");
        Assert.Contains(OrderPlacedHandler.Received, e => e.Id == ok.Id);
        Assert.DoesNotContain(OrderPlacedHandler.Received, e => e.Id == stray.Id);
    }

    [Fact]
    public async Task Saving_verifies_the_commit_through_the_unit_of_work()
    {
        await fixture.Reset();
        var row = fixture.Row("saved");

        await fixture.InScope(async sp =>
        {
            var unitOfWork = sp.GetRequiredService<IUnitOfWork>();
            await unitOfWork.GetRepository<IntegrationOutBox>().AddRange([row]);
            // The first save commits one row, so the result is true.
            Assert.True((await new Result<bool>().For(unitOfWork, true)).Value);
            // With nothing left to save, For throws this message.
            var none = await Assert.ThrowsAsync<Exception>(() => new Result<bool>().For(unitOfWork, true));
            Assert.Equal("No changes was made", none.Message);
        });
        await fixture.InScope(async sp =>
        {
            var unitOfWork = sp.GetRequiredService<IUnitOfWork>();
            // The same Id in a new scope hits the primary key, which UnitOfWork marks as a
            // duplicate.
            await unitOfWork.GetRepository<IntegrationOutBox>().AddRange([new IntegrationOutBox(row.Id, "again", "{}")]);
            await Assert.ThrowsAsync<DuplicateItemException>(() => new Result<bool>().For(unitOfWork, true));
        });
    }

    [Fact]
    public async Task Paging_counts_or_takes_the_total_and_runs_post_fetch()
    {
        await fixture.Reset();
        await fixture.Add(Enumerable.Range(0, 45).Select(i => fixture.Row($"page {i}")).ToArray());

        await fixture.InScope(async sp =>
        {
            var rows = sp.GetRequiredService<BackendDbContext>().Set<IntegrationOutBox>().OrderBy(r => r.EventName);
            // Page 3 of 20 over 45 rows gives 3 pages, 5 items and no next page.
            var counted = await rows.PaginatedListAsync(3, 20, r => r.Attempts = 7);
            Assert.Equal((45, 3, 5, true, false),
                (counted.TotalCount, counted.TotalPages, counted.Items.Count, counted.HasPreviousPage, counted.HasNextPage));
            Assert.All(counted.Items, r => Assert.Equal(7, r.Attempts));

            // A given total of 100 is taken as is: 5 pages and a next page, though only 45 rows
            // exist.
            var given = await rows.PaginatedListAsync(100, 1, 20);
            Assert.Equal((100, 5, 20, true), (given.TotalCount, given.TotalPages, given.Items.Count, given.HasNextPage));

            var mapping = new MapperConfiguration(c => c.CreateMap<IntegrationOutBox, RowName>());
            Assert.Equal(45, (await rows.ProjectToListAsync<RowName>(mapping)).Count);
            var fetched = await rows.ProjectToListAsync(r => r.Attempts = 3);
            Assert.All(fetched, r => Assert.Equal(3, r.Attempts));
        });
    }

    [Fact]
    public void Paged_requests_refuse_zero_and_failures_group_by_property()
    {
        Assert.True(new PageValidation().Validate(new Page()).IsValid);
        // Zero fails both PageNumber and PageSize.
        var failures = new PageValidation().Validate(new Page { PageNumber = 0, PageSize = 0 }).Errors;

        // Failures group by property name; the extra PageSize failure follows the validator's one
        // in order.
        var errors = new ValidationException(failures.Append(new ValidationFailure("PageSize", "again"))).Errors;

        Assert.Equal(["PageNumber at least greater than or equal to 1."], errors["PageNumber"]);
        Assert.Equal(["PageSize at least greater than or equal to 1.", "again"], errors["PageSize"]);
    }

    [Fact]
    public void Specification_applies_criteria_ordering_and_paging()
    {
        var rows = Enumerable.Range(1, 5).Select(i => new IntegrationOutBox(Guid.NewGuid(), "e", "{}") { Attempts = i }).AsQueryable();

        // Attempts 2 to 5 match. Descending order with AddPaging(0, 3) gives the top three;
        // ascending order with AddPaging(2, 3) gives 5 alone.
        var firstPage = GenericSpecification<IntegrationOutBox>.Build(r => r.Attempts > 1)
            .AddOrderByDesc(r => r.Attempts).AddPaging(0, 3);
        var secondPage = GenericSpecification<IntegrationOutBox>.Build(r => r.Attempts > 1)
            .AddOrderBy(r => r.Attempts).AddPaging(2, 3);

        Assert.Equal([5, 4, 3], SpecificationEvaluator<IntegrationOutBox>.GetQuery(rows, firstPage).Select(r => r.Attempts));
        Assert.Equal([5], SpecificationEvaluator<IntegrationOutBox>.GetQuery(rows, secondPage).Select(r => r.Attempts));
    }

    [Fact]
    public async Task Merged_expressions_filter_an_ef_query()
    {
        await fixture.Reset();
        // Four rows with Attempts 0 to 3.
        await fixture.Add(Enumerable.Range(0, 4).Select(i => fixture.Row("merge", attempts: i)).ToArray());
        Expression<Func<IntegrationOutBox, bool>> low = r => r.Attempts < 3;
        Expression<Func<IntegrationOutBox, bool>> none = x => x.Attempts == 0;

        var (both, either) = await fixture.InScope(async sp =>
        {
            var rows = sp.GetRequiredService<BackendDbContext>().Set<IntegrationOutBox>();
            // The merged lambdas use different parameter names, and EF still translates the
            // result.
            return (await rows.Where(low.Merge(y => y.Attempts > 0)).Select(r => r.Attempts).OrderBy(a => a).ToListAsync(),
                await rows.Where(none.MergeOr(y => y.Attempts == 3)).Select(r => r.Attempts).OrderBy(a => a).ToListAsync());
        });

        Assert.Equal([1, 2], both);
        Assert.Equal([0, 3], either);
    }

    [Fact]
    public void Job_filter_cancels_a_job_whose_id_is_already_processing()
    {
        var storage = JobStorage.Current;
        using var connection = storage.GetConnection();
        var job = Job.FromExpression(() => Console.WriteLine());
        // ProcessingState's constructor is internal: Hangfire's workers alone make it.
        var state = (IState)Activator.CreateInstance(typeof(ProcessingState), BindingFlags.NonPublic | BindingFlags.Instance,
            null, ["server", "worker"], null)!;
        // The created job is stored in the Processing state.
        var processing = new BackgroundJobClient(storage).Create(job, state);

        bool Cancels(string jobId)
        {
            // A new filter each call, so only the stored job state decides the outcome.
            var filter = new SingleThreadPerJobIdFilterAttribute();
            var backgroundJob = new BackgroundJob(jobId, job, DateTime.UtcNow);
            // Through IClientFilter, as Hangfire's client calls it.
            ((IClientFilter)filter).OnCreated(new CreatedContext(new CreateContext(storage, connection, job, null), backgroundJob, false, null));
            var performing = new PerformingContext(new PerformContext(storage, connection, backgroundJob, new JobCancellationToken(false)));
            filter.OnPerforming(performing);
            return performing.Canceled;
        }

        Assert.True(Cancels(processing));
        Assert.False(Cancels("not processing"));
    }
}
