using System.Collections.Concurrent;
using Hangfire;
using Hangfire.Storage;
using MediatR;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LANBERO.Application.Common;
using LANBERO.Application.Common.IntegrationEvents;
using LANBERO.Application.HangFireEvents.Common.Jobs;
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;
using LANBERO.Infrastructure;
using Xunit;

namespace Backend.Tests;

// What a caller of the back end supplies: its domain event, the integration event it maps to, its
// mapper and the handler of the published event.
public class OrderPlaced(string name) : DomainEvent
{
    public string Name { get; } = name;
}

public class OrderPlacedIntegrationEvent : IntegrationEvent
{
    // A private setter, as JsonPrivateResolver lets the factory restore.
    public string Name { get; private set; } = "";

    public static OrderPlacedIntegrationEvent For(string name) => new() { Name = name };
}

public class OrderMapper : IntegrationEventMapper
{
    protected override IntegrationEvent MapDomainEvent<T>(T domainEvent) =>
        OrderPlacedIntegrationEvent.For(((OrderPlaced)(object)domainEvent).Name);
}

public class OrderPlacedHandler : INotificationHandler<OrderPlacedIntegrationEvent>
{
    /// <summary>
    /// Static because each job resolves a new transient handler. It is never emptied, so it spans
    /// all tests and they match events by Id.
    /// </summary>
    public static readonly ConcurrentQueue<OrderPlacedIntegrationEvent> Received = new();

    public Task Handle(OrderPlacedIntegrationEvent notification, CancellationToken cancellationToken)
    {
        // The name "fail" lets a test take the handler's failure path.
        if (notification.Name == "fail") throw new InvalidOperationException("handler failed");
        Received.Enqueue(notification);
        return Task.CompletedTask;
    }
}

public class LogSink : ILoggerProvider
{
    public ConcurrentQueue<(string Category, Exception? Exception)> Errors { get; } = new();

    public ILogger CreateLogger(string categoryName) => new Logger(this, categoryName);

    public void Dispose()
    {
    }

    private record Logger(LogSink Sink, string Category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            // Only Error entries are kept; the tests look up their category and exception.
            if (logLevel == LogLevel.Error) Sink.Errors.Enqueue((Category, exception));
        }
    }
}

/// <summary>
/// Starts the program twice from Program, each on a SQLite file of its own: Events with
/// SiteSettings:EnableEvents true, the caller's mapper and handler and a log sink, Plain with events
/// off and the program's own mapper. Hangfire keeps its state per process, so the tests share these hosts.
/// </summary>
public sealed class BackendFixture : IDisposable
{
    private readonly List<string> files = [];

    public WebApplicationFactory<Program> Events { get; }
    public WebApplicationFactory<Program> Plain { get; }
    public LogSink Logs { get; } = new();
    public List<string> RecurringJobIdsAtStart { get; }

    public BackendFixture()
    {
        Events = Start(true, builder => builder.ConfigureTestServices(services =>
        {
            services.AddSingleton<IIntegrationEventMapper, OrderMapper>();
            services.AddTransient<INotificationHandler<OrderPlacedIntegrationEvent>, OrderPlacedHandler>();
        }).ConfigureLogging(logging => logging.AddProvider(Logs)));
        // Plain keeps the program's own mapper and logging, with no sink attached.
        Plain = Start(false, _ => { });

        // Reading Services builds the host, so JobStorage.Current and the recurring job exist
        // before the ids are read.
        _ = Events.Services;
        using (var connection = JobStorage.Current.GetConnection())
        {
            RecurringJobIdsAtStart = connection.GetRecurringJobs().Select(job => job.Id).ToList();
        }

        // The tests run each step themselves: no scheduled run may claim their rows meanwhile.
        RecurringJob.RemoveIfExists(EventSchedulingJob.JobId);
        var monitor = JobStorage.Current.GetMonitoringApi();
        // Waits until at least one job has succeeded and nothing is queued or running, so no
        // start-up work overlaps the first test.
        WaitUntil(() => monitor.SucceededListCount() > 0 && monitor.EnqueuedCount("default") == 0
                                                         && monitor.ProcessingCount() == 0);
    }

    private WebApplicationFactory<Program> Start(bool events, Action<IWebHostBuilder> configure)
    {
        // One file per host keeps the two databases apart.
        var file = Path.Combine(Path.GetTempPath(), $"backend-tests-{Guid.NewGuid():N}.db");
        files.Add(file);
        return new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
        {
            // bool.ToString gives "True" or "False".
            builder.UseSetting("SiteSettings:EnableEvents", events.ToString());
            builder.UseSetting("ConnectionStrings:SqlConnection", $"Data Source={file}");
            configure(builder);
        });
    }

    public static void WaitUntil(Func<bool> condition)
    {
        // Polls every 100 ms and fails the calling test after 30 seconds.
        var until = DateTime.UtcNow.AddSeconds(30);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < until, "timed out");
            Thread.Sleep(100);
        }
    }

    public IntegrationOutBox Row(string name, int attempts = 0)
    {
        // Uses the host's own mapper, so EventName and Data match what the program writes.
        var row = Events.Services.GetRequiredService<IIntegrationEventMapper>().Map(new OrderPlaced(name)).Single();
        row.Attempts = attempts;
        return row;
    }

    public IntegrationEvent Rebuild(IntegrationOutBox row) =>
        Events.Services.GetRequiredService<IIntegrationEventMapper>().Factory.Create(row);

    public async Task<T> InScope<T>(Func<IServiceProvider, Task<T>> work, WebApplicationFactory<Program>? host = null)
    {
        // A fresh scope per call gives a new DbContext, so no tracked entity carries over between
        // steps.
        using var scope = (host ?? Events).Services.CreateScope();
        return await work(scope.ServiceProvider);
    }

    public Task InScope(Func<IServiceProvider, Task> work, WebApplicationFactory<Program>? host = null) =>
        InScope(async sp =>
        {
            await work(sp);
            return true;
        }, host);

    public Task Send(IRequest request, WebApplicationFactory<Program>? host = null) =>
        InScope(sp => sp.GetRequiredService<ISender>().Send(request), host);

    /// <summary>
    /// Deletes in the database without loading rows, clearing rows other tests left behind.
    /// </summary>
    public Task<int> Reset() =>
        InScope(sp => sp.GetRequiredService<BackendDbContext>().Set<IntegrationOutBox>().ExecuteDeleteAsync());

    public Task<int> Add(params IntegrationOutBox[] rows) => InScope(sp =>
    {
        var db = sp.GetRequiredService<BackendDbContext>();
        db.AddRange(rows);
        return db.SaveChangesAsync();
    });

    /// <summary>
    /// AsNoTracking reads the stored values rather than a cached entity.
    /// </summary>
    public Task<List<IntegrationOutBox>> Rows(WebApplicationFactory<Program>? host = null) =>
        InScope(sp => sp.GetRequiredService<BackendDbContext>().Set<IntegrationOutBox>().AsNoTracking().ToListAsync(), host);

    public void Dispose()
    {
        Events.Dispose();
        Plain.Dispose();
        // Pooled connections keep the files open; clearing the pools lets File.Delete remove them.
        SqliteConnection.ClearAllPools();
        files.ForEach(File.Delete);
    }
}

/// <summary>
/// Parallelization is off because the tests share both hosts, their databases, the static handler
/// queue and Hangfire's storage.
/// </summary>
[CollectionDefinition("backend", DisableParallelization = true)]
public class BackendCollection : ICollectionFixture<BackendFixture>;
