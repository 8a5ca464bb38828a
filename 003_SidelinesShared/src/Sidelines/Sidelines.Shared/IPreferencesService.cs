/*
 * Exposes a settable manager ID, plus a read-only account email and server host.
 */
using System;

namespace Sidelines.Shared
{
    public interface IPreferencesService
    {
        public Guid ManagerId { get; set; }

        public string AccountEmail { get; }

        public string ServerHost { get; }
    }
}
