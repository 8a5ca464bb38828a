/*
 * Pairs an action with the time to run it and a name.
 */
using System;

namespace Sidelines.App.Domain
{
    public class ScheduledAction
    {
        public Action Action { get; set; }
        public DateTime When { get; set; }
        public string TaskName { get; set; }
    }
}
