// Stand-in for Xamarin.Forms animations (not served here): nothing is drawn, so each animation ends at once on its
// final value and its task is already complete (false: not cancelled).
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public static class ViewExtensions
    {
        private static readonly Task<bool> Finished = Task.FromResult(false);

        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Finished;
        }

        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
        {
            view.Scale = scale;
            return Finished;
        }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Finished;
        }
    }
}
