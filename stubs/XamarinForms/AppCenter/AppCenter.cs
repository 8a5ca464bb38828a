// Stand-in for Microsoft.AppCenter (Crashes, Analytics) (not served here): writes to the log.
namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }

    public class ErrorAttachmentLog
    {
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
