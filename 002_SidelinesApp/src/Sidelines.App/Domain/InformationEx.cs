using System;

namespace Sidelines.App.Domain
{
    /// <summary>
    /// An 'informational' exception that indicates it isn't important enough to report to our logging servers,
    /// but still has a 'message' worth reading
    /// </summary>
    public class InformationEx : Exception
    {
        /// <summary>
        /// It carries only a message; there is no inner-exception overload.
        /// </summary>
        public InformationEx(string message) : base (message) { }
    }
}
