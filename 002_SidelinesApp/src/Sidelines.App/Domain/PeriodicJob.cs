/*
 * Describes a repeating job: an id, an interval in seconds, an async criteria check, and work
 * given as either an async function or a plain action.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Sidelines.App.Domain
{
    public class PeriodicJob
    {
        public string UniqueId { get; }
        public Func<Task> RunFunc { get; }
        /// <summary>
        /// Either this or RunFunc must be non-null 
        /// </summary>
        public Action RunAction { get; }

        public Func<Task<bool>> RunCriteria { get; }
        public double IntervalSec { get; }
        public DateTime NextRunTime { get; set; }
        
        public PeriodicJob(string uniqueId, double intervalSec, Func<Task<bool>> runCriteria, Func<Task> runFunc = null,
            Action runAction = null)
        {
            UniqueId = uniqueId;
            IntervalSec = intervalSec;
            RunFunc = runFunc;
            RunCriteria = runCriteria;
            RunAction = runAction;
            // NextRunTime starts at the local construction time (DateTime.Now) and is the only
            // settable property.
            NextRunTime = DateTime.Now;
        }
    }
}
