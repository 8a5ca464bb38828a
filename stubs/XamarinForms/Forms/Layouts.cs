// Stand-in for Xamarin.Forms (not served here): layouts keep their children or content; nothing is measured or drawn.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create<Layout, Thickness>(nameof(Padding));

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout() { Children = new ElementList<T>(this); }

        public IList<T> Children { get; }

        public override IEnumerable<Element> LogicalChildren => Children.Cast<Element>().Concat(base.LogicalChildren);
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create<StackLayout, StackOrientation>(nameof(Orientation));
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create<StackLayout, double>(nameof(Spacing), 6.0);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create<ContentView, View>(nameof(Content),
            propertyChanged: (b, o, n) => { ((Element)b).Release(o as Element); ((Element)b).Adopt(n as Element); });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IEnumerable<Element> LogicalChildren => new Element[] { Content }.Concat(base.LogicalChildren);
    }

    public class ContentPresenter : ContentView { }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create<Frame, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create<Frame, float>(nameof(CornerRadius), -1f);

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public bool HasShadow { get; set; } = true;
    }

    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create<ScrollView, View>(nameof(Content),
            propertyChanged: (b, o, n) => { ((Element)b).Release(o as Element); ((Element)b).Adopt(n as Element); });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        public override IEnumerable<Element> LogicalChildren => new Element[] { Content }.Concat(base.LogicalChildren);

        /// <summary>Nothing is laid out, so there is nothing to scroll: the host shows the whole content.</summary>
        public Task ScrollToAsync(double x, double y, bool animated) => Task.CompletedTask;

        /// <summary>
        /// Like the overload above, this returns a completed task without moving anything. In
        /// Xamarin.Forms it scrolls until the element reaches the given position, and the task
        /// completes when the scroll ends.
        /// </summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => Task.CompletedTask;
    }

    /// <summary>Layout compression is a drawing optimisation; the flag is only kept.</summary>
    public static class CompressedLayout
    {
        public static readonly BindableProperty IsHeadlessProperty = BindableProperty.Create<Layout, bool>("IsHeadless");

        public static void SetIsHeadless(BindableObject bindable, bool value) => bindable.SetValue(IsHeadlessProperty, value);
    }
}
