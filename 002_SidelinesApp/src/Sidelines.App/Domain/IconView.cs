/*
 * View with two bindable properties, an icon source string and a foreground Color. Both are stored
 * through GetValue and SetValue, so bindings and styles can update them; neither has a default set
 * here.
 */
using Xamarin.Forms;

namespace Sidelines.App.Domain
{
    public class IconView : View
    {
        public static readonly BindableProperty ForegroundProperty =
            BindableProperty.Create(
                nameof(Foreground),
                typeof(Color),
                typeof(IconView)
            );

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(
                nameof(Source),
                typeof(string),
                typeof(IconView)
            );

        public Color Foreground
        {
            get { return (Color)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
