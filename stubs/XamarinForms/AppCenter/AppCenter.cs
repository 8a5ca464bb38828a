// Stand-in for Microsoft.AppCenter (Crashes, Analytics) (not served here): what would be sent goes to the log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
            => HostLog.Write("AppCenter: start " + string.Join(", ", services.Select(s => s.Name)));

        public static void SetUserId(string userId) => HostLog.Write("AppCenter: user " + userId);
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// Properties and attachment texts are dropped here, unlike the real Crashes, which sends
        /// them with the error report.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var names = (attachments ?? new ErrorAttachmentLog[0]).Where(a => a != null).Select(a => a.FileName);
            HostLog.Write($"Crashes: {exception} | attachments: {string.Join(", ", names)}");
        }
    }

    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }
        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
            => new ErrorAttachmentLog { Text = text, FileName = fileName };
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static Task SetEnabledAsync(bool enabled)
        {
            HostLog.Write("Analytics: enabled " + enabled);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Properties are dropped, unlike the real Analytics, which sends them with the event.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
            => HostLog.Write("Analytics: " + name);
    }
}
