// Stand-in for Xamarin.Forms.Platform.Android (not served here): the activity that loads the Forms application,
// view renderers and the colour conversion. Nothing is drawn: a renderer gets its element through SetElement.
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        // The in-memory element tree needs no platform set-up.
        public static void Init(Context activity, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// In this stub LoadApplication only makes the application current, while Xamarin.Forms
        /// also builds and shows the native views of the application's main page.
        /// </summary>
        protected void LoadApplication(global::Xamarin.Forms.Application application)
            => global::Xamarin.Forms.Application.Current = application;
    }

    public class ElementChangedEventArgs<TElement> : System.EventArgs where TElement : global::Xamarin.Forms.Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View
        where TView : global::Xamarin.Forms.View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        protected bool AutoPackage { get; set; } = true;

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        public void SetElement(TView element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public static class ResourceManager
    {
        public static Drawable GetDrawable(Context context, string name) => new Drawable(name);
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this global::Xamarin.Forms.Color self)
        {
            System.Drawing.Color color = self;
            return new global::Android.Graphics.Color(color.R, color.G, color.B, color.A);
        }
    }
}
