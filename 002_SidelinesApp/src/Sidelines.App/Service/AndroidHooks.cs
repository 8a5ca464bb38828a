/*
 * Static slots through which shared code calls platform functions that the platform side assigns.
 */
namespace Sidelines.App.Service
{
    public static class AndroidHooks
    {
        public static App App { get; set; }

        public static System.TimeSpan OnCreateTimeSpent { get; set; }

        public static System.Func<int> GetDeviceTotalRamInMb { get; set; }
        public static System.Action RecreateInternal { get; set; }

        public static System.Action ExitAppActionInternal { get; set; }

        public static System.Action MinimizeApp { get; set; }

        /// <summary>
        /// Defaults to returning false so it can be called before assignment; the other delegates
        /// start null.
        /// </summary>
        public static System.Func<bool> IsAppVisible { get; set; } = () => false;

        public static System.Func<float> GetAnimatorDurationScale { get; set; }

        public static System.Action HaveUserSelectGoogleAccountAction { get; set; }
    }
}
