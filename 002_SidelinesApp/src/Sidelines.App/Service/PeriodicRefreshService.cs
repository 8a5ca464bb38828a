/*
 * Runs registered jobs on a background loop while the app is visible, with each job running on its
 * own interval once its criteria check passes. Jobs are added once per id, and the same jobs can
 * also be run on demand. The loop writes a heartbeat each pass, and the restart logic reads that
 * heartbeat to start a new loop once the old one has gone quiet for over a minute. A loop ends
 * when Stop is called or when the stored launch id differs from the one this service was built
 * with.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Xamarin.Essentials;

namespace Sidelines.App.Service
{
    public class PeriodicRefreshService : ServiceBase
    {
        /// <summary>
        /// Both are copied from Pref.LatestLaunchId at construction, and a different stored id ends
        /// the loop and blocks restarts.
        /// </summary>
        private string OriginalLaunchId { get; }
        private string StartedForLaunchId { get; }
        /// <summary>
        /// The minute and second of creation or restart, used only to tell loops apart in debug
        /// logs.
        /// </summary>
        private string ShortInstanceName { get; set; }

        public bool IsInitialized { get; private set; } = false;

        private readonly ConcurrentBag<PeriodicJob> _jobs = new ConcurrentBag<PeriodicJob>();
        /// <summary>
        /// Heartbeat written at the top of each loop pass; MinValue means the loop has never run.
        /// </summary>
        private DateTime _lastAliveTime = DateTime.MinValue;

        private DateTime _lastRestartTime = DateTime.MinValue;
        private readonly object _lockRestarts = new object();

        private bool _shouldStop = false;

        public PeriodicRefreshService()
        {
            ShortInstanceName = DateTime.Now.ToString("mmss");
            OriginalLaunchId = StartedForLaunchId = Pref.LatestLaunchId;
        }

        /// <summary>
        /// True once the heartbeat is over a minute old, e.g. last alive at 10:00:00 and now
        /// 10:01:05. This also happens after Stop has ended the loop.
        /// </summary>
        private bool HasStoppedWorking()
        {
            return IsInitialized && Pref.LatestLaunchId == OriginalLaunchId && _lastAliveTime > DateTime.MinValue && _lastAliveTime < DateTime.Now.AddMinutes(-1);
        }

        /// <summary>
        /// Needs more than 30 seconds since the last restart and the same launch id, so restarts
        /// happen at most once every 30 seconds.
        /// </summary>
        private bool ShouldRestart()
        {
            return _lastRestartTime.SecondsSince() > 30
                   && Pref.LatestLaunchId == OriginalLaunchId
                   && HasStoppedWorking();
        }

        /// <summary>
        /// The check is repeated inside the lock so that two callers passing the first check cannot
        /// both start a loop.
        /// </summary>
        public void ConsiderRestart()
        {
            if (!ShouldRestart()) return;
            lock (_lockRestarts)
            {
                if (!ShouldRestart()) return;

                // Cleared so the new loop does not exit at once after an earlier Stop.
                _shouldStop = false;
                _lastRestartTime = DateTime.Now;
                ShortInstanceName = DateTime.Now.ToString("mmss");
                Start();

                Toolkit.TrackEvent("Restarted periodic tasks");
            }
        }

        /// <summary>
        /// A job whose id matches an existing one under EqualsCi is ignored, so the first
        /// registration's interval and delegates stay in place.
        /// </summary>
        public void AddJob(string uniqueId, double intervalSec, Func<Task<bool>> runCriteria, Func<Task> runFunc = null, Action runAction = null)
        {
            if (_jobs.Any(j => j.UniqueId.EqualsCi(uniqueId))) return;
            _jobs.Add(new PeriodicJob(uniqueId, intervalSec, runCriteria, runFunc, runAction));
        }

        /// <summary>
        /// Pushes the job's next run to IntervalSec from now; the id match here is exact, unlike
        /// AddJob.
        /// </summary>
        public void FlagAsHasRunNow(string jobId)
        {
            var job = _jobs.FirstOrDefault(j => j.UniqueId == jobId);
            if (job != null)
            {
                job.NextRunTime = DateTime.Now.AddSeconds(job.IntervalSec);
            }
        }

        public void Start()
        {
            // The loop runs on a thread-pool item and Start returns at once; each call queues
            // another loop.
            ThreadPool.QueueUserWorkItem(async x =>
            {
                IsInitialized = true;
                await App.Api.LogDebug($"Per {ShortInstanceName} | Starting");

                while (StartedForLaunchId == Pref.LatestLaunchId && !_shouldStop)
                {
                    // Updated even while the app is hidden, so only a stalled or ended loop lets
                    // the heartbeat go stale.
                    _lastAliveTime = DateTime.Now;

                    try
                    {
                        // The continue still runs the finally block, so a hidden app waits about
                        // 1200 ms per pass.
                        if (!AndroidHooks.IsAppVisible()) { await Task.Delay(1000); continue; }

                        // Skips null jobs and jobs with empty ids, and keeps one job per id.
                        foreach (var job in _jobs.Where(j => !string.IsNullOrEmpty(j?.UniqueId)).Distinct(j => j.UniqueId))
                        {
                            try
                            {
                                if (StartedForLaunchId != Pref.LatestLaunchId) break;

                                // RunCriteria is awaited only when the job is already due, and
                                // only after the App and Toolkit checks pass and the app is not
                                // booting.
                                var dueAndCriteria = App != null && Toolkit != null && !App.IsBooting
                                                     && (job?.RunCriteria != null
                                                         && DateTime.Now >= job.NextRunTime
                                                         && await job.RunCriteria() == true);
                                if (!dueAndCriteria) continue;

                                var timeTaken = await App.Toolkit.TimeItAsync(async () =>
                                {
                                    await RunNow(job);
                                });
                                // The time is right-aligned to three characters with non-breaking
                                // spaces, e.g. 7 becomes two spaces followed by 7.
                                if (timeTaken > 0 && App.Api != null)
                                    await App.Api.LogDebug($"Per {ShortInstanceName} | {("" + timeTaken).PadLeft(3, '\u00A0')} ms | {job.UniqueId}");
                            }
                            catch { }
                        }
                    }
                    catch{}
                    finally
                    {
                        // Adds a 200 ms pause after every pass.
                        await Task.Delay(200);
                    }
                }

                if (App?.Api != null) await App.Api.LogDebug($"Per {ShortInstanceName} | END. App LaunchId was {OriginalLaunchId.SubstrSafe(0, 4)}. Current: {Pref.LatestLaunchId.SubstrSafe(0, 4)}");
                // Runs only after the loop has exited, clearing the ongoing-restart marker.
                Toolkit.IsOngoingRestartUntilUtc = DateTime.MinValue;
            });
        }

        /// <summary>
        /// Runs only when the job is already overdue; the spinner delegates are called only in that
        /// case.
        /// </summary>
        public async Task RunIfDue(string jobId, Func<Task> startSpinnerTask = null, Func<Task> stopSpinnerTask = null)
        {
            var job = _jobs.FirstOrDefault(j => j.UniqueId == jobId);
            if (job != null && job.NextRunTime < DateTime.Now)
            {
                if (startSpinnerTask != null) await startSpinnerTask();
                await RunNow(job);
                await App.Api.LogDebug($"Per {ShortInstanceName} | OnDemand, due: " + jobId);
                if (stopSpinnerTask != null) await stopSpinnerTask();
            }
        }

        /// <summary>
        /// Runs the job whatever its due time; an unknown id does nothing.
        /// </summary>
        public async Task RunNow(string jobId)
        {
            var job = _jobs.FirstOrDefault(j => j.UniqueId == jobId);
            if (job != null)
            {
                await RunNow(job);
            }
        }

        private async Task RunNow(PeriodicJob job)
        {
            // Setting MaxValue makes the job look not due while it runs, so the loop will not
            // start it a second time.
            job.NextRunTime = DateTime.MaxValue;
            try
            {
                if (job.RunFunc != null)
                    await job.RunFunc();
                else if (job.RunAction != null)
                    job.RunAction();
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers and the loop go on.
                await App.Api.LogDebug(ex.ToString());
            }
            finally
            {
                // The next run is counted from the moment the run finishes, e.g. interval 60 and a
                // run ending at 12:00:10 gives 12:01:10.
                job.NextRunTime = DateTime.Now.AddSeconds(job.IntervalSec);
            }
        }

        /// <summary>
        /// Only sets a flag; the loop exits at its next condition check, after the current pass and
        /// its delay.
        /// </summary>
        public void Stop()
        {
            _shouldStop = true;
        }
    }
}
