/*
 * Sets up Hangfire only when SiteSettings:EnableEvents parses as true. ConfigureHangfire registers
 * the services, storage and server, and ConfigureHangFireJobs, called on the built app, adds the
 * dashboard and the recurring event job. Storage is SQL Server when SiteSettings:UseSqlServer
 * parses as true and in memory otherwise.
 */
using Hangfire;
using Hangfire.Console;
using Hangfire.MemoryStorage;
using Hangfire.SqlServer;
using LANBERO.Application.Common.EventBus;
using LANBERO.Application.HangFireEvents.Common.DataConnectors;

namespace LANBERO.Application.HangFireEvents;

public static class HangFire
{
    public static void ConfigureHangfire(this IServiceCollection services, ConfigurationManager configuration)
    {
        bool useHangfire;
        // A missing or unparsable value leaves useHangfire false, so events stay off unless the
        // setting parses as true.
        _ = bool.TryParse(configuration["SiteSettings:EnableEvents"], out useHangfire);
        if (!useHangfire)
        {
            return;
        }

        services.AddTransient<EventDataConnector>();
        services.AddTransient<EventManager>();

        services.AddHangfire(options =>
        {

            bool useProduction;
            _ = bool.TryParse(configuration["SiteSettings:UseSqlServer"], out useProduction);
            if (useProduction)
            {
                string? connectionString = configuration["ConnectionStrings:SqlConnection"];
                options.UseSqlServerStorage(connectionString, new SqlServerStorageOptions()
                {
                    QueuePollInterval = TimeSpan.FromSeconds(15),
                    JobExpirationCheckInterval = TimeSpan.FromHours(1),
                    CountersAggregateInterval = TimeSpan.FromMinutes(5)
                });
            }
            else
            {
                // With memory storage, queued and recurring jobs do not survive a process restart.
                options.UseMemoryStorage();
            }

            options.UseSimpleAssemblyNameTypeSerializer();
            options.UseRecommendedSerializerSettings();
            options.UseConsole();

        });
        // A single worker means this server runs one job at a time.
        services.AddHangfireServer(options => { options.WorkerCount = 1; });


        // A global filter retries each failed job at most twice automatically.
        GlobalJobFilters.Filters.Add(new AutomaticRetryAttribute() { Attempts = 2 });

    }

    public static void ConfigureHangFireJobs(this WebApplication app)
    {
        bool useHangfire;
        _ = bool.TryParse(app.Configuration["SiteSettings:EnableEvents"], out useHangfire);

        // This reads the same setting as ConfigureHangfire, so jobs are registered only when the
        // services were added.
        if (useHangfire)
        {
            app.UseHangfireDashboard();
            app.MapHangfireDashboard();
          
            RecurringJob.AddOrUpdate<Common.Jobs.EventSchedulingJob>(
                Common.Jobs.EventSchedulingJob.JobId,
                x => x.HandleJobAsync(),
                "*/20 * * * * *"
            );
            // Runs the job once right away rather than waiting for the first 20-second tick.
            RecurringJob.TriggerJob(Common.Jobs.EventSchedulingJob.JobId);
        }
    }
}
