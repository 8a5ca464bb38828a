using System;
using System.Threading.Tasks;
using Sidelines.App.Service;
using Xamarin.Forms;

namespace Sidelines.App.Builder
{
    // The games stats a player view shows: the stats type picked in the view (current club or career)
    public class ProcessedPlayerGamesStats
    {
        public static string[] StatsTypes { get; } = { "Current club", "Career" };

        public Guid PlayerGuid { get; set; }

        public string StatsType { get; set; } = StatsTypes[0];
    }

    public class ProcessedMyPlayerGamesStats : ProcessedPlayerGamesStats
    {
    }

    public class ProcessMyPlayerStats<T> where T : ProcessedPlayerGamesStats, new()
    {
        public T GetProcessedPlayerStats(Guid playerGuid)
        {
            return new T { PlayerGuid = playerGuid };
        }
    }

    // What closing the popup of a player view does while a swipe puts the next player's view in its place
    public static class IPopupBackgroundProvider
    {
        public static Action CloseOverride { get; private set; }

        public static void OverrideClose(Action onClose)
        {
            CloseOverride = onClose;
        }
    }

    public static class PlayerViewExtensions
    {
        // Pulses the view the given number of times, to draw the eye to it
        public static async void AnimationRepeat<T>(this T view, int times, int delayMs, double length = 1, Easing easing = null)
            where T : VisualElement
        {
            for (var i = 0; i < times; i++)
            {
                await view.ScaleTo(1 + 0.2 * length, 100, easing);
                await view.ScaleTo(1, 100, easing);
                await Task.Delay(delayMs);
            }
        }

        // Runs the task without awaiting it; a failure is logged instead of lost
        public static async void FireAndForgetSafeAsync(this Task task)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                AndroidHooks.App?.Toolkit?.LogException(ex);
            }
        }
    }
}
