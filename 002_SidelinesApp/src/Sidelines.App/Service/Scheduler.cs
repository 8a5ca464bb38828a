/*
 * Keeps named callbacks, each with a due time, in a concurrent dictionary. ProcessScheduledTasks
 * runs every callback whose time has passed and then removes those names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Sidelines.App.Domain;

namespace Sidelines.App.Service
{
    public class Scheduler : ServiceBase
    {
        private ConcurrentDictionary<string, ScheduledAction> ScheduledActions { get; }
            = new ConcurrentDictionary<string, ScheduledAction>();

        /// <summary>
        /// Rescheduling an existing name only moves its due time; the action passed in is ignored
        /// and the original one stays.
        /// </summary>
        public void Schedule(string taskName, Action action, DateTime when)
        {
            if (ScheduledActions.ContainsKey(taskName))
            {
                ScheduledActions[taskName].When = when;
                return;
            }

            // Add
            ScheduledActions.TryAdd(
                taskName,
                new ScheduledAction
                {
                    Action = action,
                    When = when,
                    TaskName = taskName,
                });
        }

        public void ProcessScheduledTasks()
        {
            var tasksToRemove = new List<string>();

            foreach (var scheduledAction in ScheduledActions)
            {
                // Compares against local DateTime.Now, so callers should pass local times. Due
                // actions run synchronously on the calling thread.
                if (scheduledAction.Value.When < DateTime.Now)
                {
                    tasksToRemove.Add(scheduledAction.Key);
                    scheduledAction.Value.Action.Invoke();
                }
            }

            // We need to remove from now
            tasksToRemove.ForEach(async taskName =>
            {
                if (!ScheduledActions.TryRemove(taskName, out _))
                    await App.Api.LogDebug("Schedule ERROR: Unable to remove " + taskName);
            });
        }
    }
}
