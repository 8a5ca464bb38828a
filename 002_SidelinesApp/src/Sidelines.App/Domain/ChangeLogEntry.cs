/*
 * Plain data holder for one change-log line: its text, version, and minor, latest and
 * older-changes flags.
 */
namespace Sidelines.App.Domain
{
    public class ChangeLogEntry
    {
        public bool IsMinor { get; set; }

        public string Text { get; set; }

        public string Version { get; set; }

        public bool IsLatestVersion { get; set; }

        public bool IsOlderChangesVersion { get; set; }
    }
}
