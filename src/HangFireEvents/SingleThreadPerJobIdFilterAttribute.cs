/*
 * A Hangfire client and server filter. When a job is created, it looks in storage for a processing
 * job with the same Id and, if it finds one, sets a flag on the filter instance; OnPerforming on
 * that same instance then cancels the run.
 */
using Hangfire.Client;
using Hangfire.Common;
using Hangfire.Server;
using System.Collections.Concurrent;

namespace LANBERO.Application.HangFireEvents;

public class SingleThreadPerJobIdFilterAttribute : JobFilterAttribute, IServerFilter, IClientFilter
{
    private readonly static ConcurrentDictionary<string, object> LockObjects = new();
    /// <summary>
    /// This flag is set only by OnCreated and read only by OnPerforming. It belongs to the filter
    /// instance, not to one job, and no member sets it back to false.
    /// </summary>
    private bool Exists = false;

    public void OnPerforming(PerformingContext context)
    {
        string jobId = context.BackgroundJob.Id;
        if (Exists)
        {
            context.Canceled = true;
            Console.WriteLine($"Job with id {jobId} is already executing. Cancelling this instance.");
        }
        return;
    }

    public void OnPerformed(PerformedContext filterContext)
    {

    }

    /// <summary>
    /// Scans every processing job in the current storage, from index 0 to int.MaxValue, for a key
    /// equal to jobId.
    /// </summary>
    private bool IsJobAlreadyExecuting(string jobId)
    {
        // Check the Hangfire storage for jobs with the same ID that are currently processing.

        return Hangfire.JobStorage.Current.GetMonitoringApi()
            .ProcessingJobs(0, int.MaxValue)
            .Any(job => job.Key == jobId);
    }

    public void OnCreating(CreatingContext context)
    {

    }

    public void OnCreated(CreatedContext context)
    {
        string jobId = context.BackgroundJob.Id;
        // Check the Hangfire storage for jobs with the same ID that are currently processing.
        if (IsJobAlreadyExecuting(jobId))
        {
            Exists = true;
            Console.WriteLine($"Job with id {jobId} is already executing. Cancelling this instance.");
        }
        return;
    }

}
