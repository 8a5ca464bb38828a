/*
 * Fluent extension methods for building Xamarin.Forms views in code: each call sets one or a few
 * properties, such as layout options, margins, fonts, colors, line breaking or data bindings. Most
 * of them return the same instance they were given, so a view can be configured in a single
 * chained expression. Many of the View methods return null when given null, so a chain that starts
 * from a missing view carries on without throwing. Several Label, Span and Entry methods have no
 * such check. The Map* methods share one pattern: they first set the element's BindingContext when
 * it differs, then bind one property to a path on that context. WrapInShadow and ToSmoothFrame
 * differ from the rest: they build and return a new container around the view, so the chain
 * continues on that container.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sharpnado.Shades;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Xamarin.Forms;

namespace Sidelines.App.Extensions
{
    /// <summary>
    /// Holds only static extension methods and no state, so calls can be made in any order. When
    /// two calls set the same property, the later one wins. The exceptions are the Air* methods,
    /// which keep the larger margin, and ExtraAir, Smaller and Bigger, which add to the current
    /// value.
    /// </summary>
    public static class FluentExt
    {
        /// <summary>
        /// With InputTransparent set, this view stops taking touch input and the elements beneath
        /// it receive the touches. The returned view is the same instance, so the chain can go on.
        /// </summary>
        public static T ClickThrough<T>(this T view) where T : View
        {
            view.InputTransparent = true;
            return view;
        }

        /// <summary>
        /// Sets a scale factor on the element's horizontal axis and returns the element. ScaleY
        /// below does the same for the vertical axis.
        /// </summary>
        public static T ScaleX<T>(this T obj, double scale) where T : VisualElement
        {
            obj.ScaleX = scale;
            return obj;
        }

        public static T ScaleY<T>(this T obj, double scale) where T : VisualElement
        {
            obj.ScaleY = scale;
            return obj;
        }

        /// <summary>
        /// Awaitable fade that avoids useless animations. It does nothing when the view is already
        /// at the target opacity, and for a zero or negative duration it sets the opacity at once
        /// instead of animating.
        /// </summary>
        public static async Task FadeToAsync(this VisualElement view, double opacity, int fadeTime = 250,
            Easing easing = null)
        {
            // Compares opacities with a tolerance instead of ==, because opacity is a double. For
            // example, 0.9995 against a target of 1 counts as already there, and the method
            // returns a completed task without starting an animation.
            if (System.Math.Abs(view.Opacity - opacity) < 0.001)
                return;

            // The instant path also keeps negative values away from the (uint) cast below. In an
            // unchecked context that cast would turn -1 into a very large duration.
            if (fadeTime < 1)
                view.Opacity = opacity;
            else
                await view.FadeTo(opacity, (uint)fadeTime, easing);
        }

        public static T HorizStart<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.HorizontalOptions = LayoutOptions.Start;
            return view;
        }

        public static T HorizStartExp<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.HorizontalOptions = LayoutOptions.StartAndExpand;
            return view;
        }

        public static T HorizCenter<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.HorizontalOptions = LayoutOptions.Center;
            return view;
        }

        /// <summary>
        /// Centers both the label's box in its parent and the text inside that box. HorizCenter
        /// only does the first, and TextHorizCenter only the second. Unlike most methods here it
        /// takes a Label, not a generic T, so the chain continues typed as Label.
        /// </summary>
        public static Label FullHorizCenter(this Label label)
        {
            if (label != null)
            {
                label.HorizontalOptions = LayoutOptions.Center;
                label.HorizontalTextAlignment = TextAlignment.Center;
            }

            return label;
        }

        public static T HorizCenterExp<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.HorizontalOptions = LayoutOptions.CenterAndExpand;
            return view;
        }

        public static T HorizEnd<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.HorizontalOptions = LayoutOptions.End;
            return view;
        }

        public static T HorizEndExp<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.HorizontalOptions = LayoutOptions.EndAndExpand;
            return view;
        }

        public static T HorizFill<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.HorizontalOptions = LayoutOptions.Fill;
            return view;
        }

        public static T HorizFillExp<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.HorizontalOptions = LayoutOptions.FillAndExpand;
            return view;
        }

        public static T VertiStart<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.VerticalOptions = LayoutOptions.Start;
            return view;
        }

        public static T VertiStartExp<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.VerticalOptions = LayoutOptions.StartAndExpand;
            return view;
        }

        public static T VertiCenter<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.VerticalOptions = LayoutOptions.Center;
            return view;
        }

        public static T VertiCenterExp<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.VerticalOptions = LayoutOptions.CenterAndExpand;
            return view;
        }

        public static T VertiEnd<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.VerticalOptions = LayoutOptions.End;
            return view;
        }

        public static T VertiEndExp<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.VerticalOptions = LayoutOptions.EndAndExpand;
            return view;
        }

        public static T VertiFill<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.VerticalOptions = LayoutOptions.Fill;
            return view;
        }

        public static T VertiFillExp<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.VerticalOptions = LayoutOptions.FillAndExpand;
            return view;
        }

        /// <summary>
        /// Setting IsVisible to false takes the view out of layout, so it gives up its space.
        /// Compare Invisible, which only sets opacity to 0 and keeps the space. The property is
        /// written only when it changes.
        /// </summary>
        public static T Hide<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            if (view.IsVisible)
                view.IsVisible = false;
            return view;
        }

        /// <summary>
        /// Opacity 0 hides the view but still leaves its space in layout. Visible sets it back to
        /// 1, and it does not touch IsVisible.
        /// </summary>
        public static T Invisible<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Opacity = 0;
            return view;
        }

        public static T Visible<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Opacity = 1;
            return view;
        }

        /// <summary>
        /// Puts the given view into the presenter as its content. If the presenter or the view is
        /// null it returns without change, so passing null never clears content that is already
        /// there.
        /// </summary>
        public static void Show(this ContentPresenter presenter, View view)
        {
            if (presenter == null || view == null)
                return;
            presenter.Content = view;
        }

        /// <summary>
        /// Counterpart of Hide: it writes IsVisible only when the view is hidden. It does not reset
        /// Opacity, so a view made Invisible before stays see-through.
        /// </summary>
        public static T Show<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            if (!view.IsVisible)
                view.IsVisible = true;
            return view;
        }

        /// <summary>
        /// Has no null check of its own. A null view is still safe, because Hide and Show both
        /// return null for it.
        /// </summary>
        public static T ShowWhen<T>(this T view, bool condition) where T : View
        {
            if (!condition)
                return view.Hide();
            return view.Show();
        }

        /// <summary>
        /// Sets the font family by name only. The name must match a font the app registers, or the
        /// platform falls back to another font.
        /// </summary>
        public static T Bold<T>(this T label) where T : Label
        {
            if (label == null)
                return null;
            label.FontFamily = "fontbold";
            return label;
        }

        /// <summary>
        /// Unlike Bold, this method also writes the standard family when the condition is false. So
        /// a label that is reused (for example in a list cell) goes back from bold to standard.
        /// </summary>
        public static T BoldWhen<T>(this T label, bool condition) where T : Label
        {
            if (label == null)
                return null;
            label.FontFamily = condition ? "fontbold" : "fontstandard";
            return label;
        }

        public static T White<T>(this T label) where T : Label
        {
            if (label == null)
                return null;
            label.TextColor = Domain.Styling.ColorWhite;
            return label;
        }

        public static T Orange<T>(this T label) where T : Label
        {
            if (label == null)
                return null;
            label.TextColor = Domain.Styling.ColorOrange;
            return label;
        }

        /// <summary>
        /// Wraps the view in a Sharpnado Shadows container with a single shade and returns that
        /// container, not the view. The caller has to put the returned Shadows into the layout.
        /// Further Label or View calls in the chain then act on the wrapper. Without a color
        /// argument the shade is black, at opacity 0.3, blur 4, and offset 1,1.
        /// </summary>
        public static Shadows WrapInShadow(this View view, int radius = 4, double opacity = 0.3,
            int offsetX = 1,
            int offsetY = 1, Color? shadowColor = null)
        {
            var shades = new List<Shade>
            {
                new Shade
                {
                    Color = shadowColor ?? Xamarin.Forms.Color.Black, BlurRadius = radius, Opacity = opacity,
                    Offset = new Point(offsetX, offsetY)
                }
            };
            return new Shadows
            {
                Shades = shades,
                Content = view
            };
        }

        /// <summary>
        /// Sets an absolute size of 16. Unlike Bigger, calling it more than once does not raise the
        /// size any further.
        /// </summary>
        public static T Promote<T>(this T label) where T : Label
        {
            if (label == null)
                return null;
            label.FontSize = 16;
            return label;
        }

        public static T TransparentBlack<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.BackgroundColor = Domain.Styling.ColorTransparentBlack;
            return view;
        }

        /// <summary>
        /// Adds to each side of the current margin instead of replacing it. For example, a margin
        /// of (5,0,0,0) with left: 3, top: 2 becomes (8,2,0,0). Calling it twice adds twice.
        /// </summary>
        public static T ExtraAir<T>(this T view, double left = 0, double top = 0, double right = 0,
            double bottom = 0) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left + left, view.Margin.Top + top, view.Margin.Right + right,
                view.Margin.Bottom + bottom);
            return view;
        }

        /// <summary>
        /// The Air* methods that follow each raise one side of the margin to a minimum and leave
        /// the other three sides alone. Tiny, Small, plain, Medium, Big, Huge and SuperHuge stand
        /// for 2, 5, 10, 15, 20, 30 and 40. Math.Max means they never shrink a margin. For example,
        /// a left margin of 4 becomes 2→4, 10→10, while 12 stays 12. Calling AirLeftSmall after
        /// AirLeft leaves 10.
        /// </summary>
        public static T AirLeftTiny<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(System.Math.Max(2, view.Margin.Left), view.Margin.Top, view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        public static T AirLeftSmall<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(System.Math.Max(5, view.Margin.Left), view.Margin.Top, view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        public static T AirLeft<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(System.Math.Max(10, view.Margin.Left), view.Margin.Top, view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        public static T AirLeftMedium<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(System.Math.Max(15, view.Margin.Left), view.Margin.Top, view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        public static T AirLeftBig<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(System.Math.Max(20, view.Margin.Left), view.Margin.Top, view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        public static T AirLeftHuge<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(System.Math.Max(30, view.Margin.Left), view.Margin.Top, view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        /// <summary>
        /// Same minimum rule as the AirLeft* family, applied to the right side of the margin.
        /// </summary>
        public static T AirRightTiny<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, System.Math.Max(2, view.Margin.Right),
                view.Margin.Bottom);
            return view;
        }

        public static T AirRightSmall<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, System.Math.Max(5, view.Margin.Right),
                view.Margin.Bottom);
            return view;
        }

        public static T AirRight<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, System.Math.Max(10, view.Margin.Right),
                view.Margin.Bottom);
            return view;
        }

        public static T AirRightMedium<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, System.Math.Max(15, view.Margin.Right),
                view.Margin.Bottom);
            return view;
        }

        public static T AirRightBig<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, System.Math.Max(20, view.Margin.Right),
                view.Margin.Bottom);
            return view;
        }

        public static T AirRightHuge<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, System.Math.Max(30, view.Margin.Right),
                view.Margin.Bottom);
            return view;
        }

        /// <summary>
        /// Same minimum rule, applied to the bottom margin.
        /// </summary>
        public static T AirBelowTiny<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, view.Margin.Right,
                System.Math.Max(2, view.Margin.Bottom));
            return view;
        }

        public static T AirBelowSmall<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, view.Margin.Right,
                System.Math.Max(5, view.Margin.Bottom));
            return view;
        }

        public static T AirBelow<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, view.Margin.Right,
                System.Math.Max(10, view.Margin.Bottom));
            return view;
        }

        public static T AirBelowMedium<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, view.Margin.Right,
                System.Math.Max(15, view.Margin.Bottom));
            return view;
        }

        public static T AirBelowBig<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, view.Margin.Right,
                System.Math.Max(20, view.Margin.Bottom));
            return view;
        }

        public static T AirBelowHuge<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, view.Margin.Right,
                System.Math.Max(30, view.Margin.Bottom));
            return view;
        }

        /// <summary>
        /// Same minimum rule, applied to the top margin.
        /// </summary>
        public static T AirAboveTiny<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, System.Math.Max(2, view.Margin.Top), view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        public static T AirAboveSmall<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, System.Math.Max(5, view.Margin.Top), view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        public static T AirAbove<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, System.Math.Max(10, view.Margin.Top), view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        public static T AirAboveMedium<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, System.Math.Max(15, view.Margin.Top), view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        public static T AirAboveBig<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, System.Math.Max(20, view.Margin.Top), view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        public static T AirAboveHuge<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, System.Math.Max(30, view.Margin.Top), view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        /// <summary>
        /// The largest step, a minimum of 40. It exists only for the top and bottom sides.
        /// </summary>
        public static T AirAboveSuperHuge<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, System.Math.Max(40, view.Margin.Top), view.Margin.Right,
                view.Margin.Bottom);
            return view;
        }

        public static T AirBelowSuperHuge<T>(this T view) where T : View
        {
            if (view == null)
                return null;
            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, view.Margin.Right,
                System.Math.Max(40, view.Margin.Bottom));
            return view;
        }

        /// <summary>
        /// Unlike AirLeft*, this sets the side to exactly the given value, so it can also make the
        /// margin smaller. The other three sides are copied over unchanged. MarginTop, MarginRight
        /// and MarginBottom do the same for their sides.
        /// </summary>
        public static T MarginLeft<T>(this T view, double margin) where T : View
        {
            if (view == null)
                return null;

            view.Margin = new Thickness(margin, view.Margin.Top, view.Margin.Right, view.Margin.Bottom);
            return view;
        }

        public static T MarginTop<T>(this T view, double margin) where T : View
        {
            if (view == null)
                return null;

            view.Margin = new Thickness(view.Margin.Left, margin, view.Margin.Right, view.Margin.Bottom);
            return view;
        }

        public static T MarginRight<T>(this T view, double margin) where T : View
        {
            if (view == null)
                return null;

            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, margin, view.Margin.Bottom);
            return view;
        }

        public static T MarginBottom<T>(this T view, double margin) where T : View
        {
            if (view == null)
                return null;

            view.Margin = new Thickness(view.Margin.Left, view.Margin.Top, view.Margin.Right, margin);
            return view;
        }

        /// <summary>
        /// Binds the image Source one-way to propName on bindingContext. The context is assigned
        /// only when it is a different reference (object != compares references). A null context
        /// passed to an element that inherited one from its parent sets it to null, and that cuts
        /// the inherited context off.
        /// </summary>
        public static Image MapImageSource(this Image obj, string propName, object bindingContext)
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(Image.SourceProperty, propName, BindingMode.OneWay);
            return obj;
        }

        /// <summary>
        /// One-way binding of the picker's item list. Changes in the source property replace the
        /// list, but the picker never writes back.
        /// </summary>
        public static Picker MapItemSource(this Picker picker, string propName, object bindingContext)
        {
            if (bindingContext != picker.BindingContext)
                picker.BindingContext = bindingContext;
            picker.SetBinding(Picker.ItemsSourceProperty, propName, BindingMode.OneWay);
            return picker;
        }

        /// <summary>
        /// The path is resolved against each item in ItemsSource to produce its display text, not
        /// against the picker's BindingContext. That is why no context is set here.
        /// </summary>
        public static Picker MapShownItemProperty(this Picker picker, string propName)
        {
            picker.ItemDisplayBinding = new Binding(propName);
            return picker;
        }

        /// <summary>
        /// The only Picker binding here that is two-way, so a choice made by the user is written
        /// back to propName on the context.
        /// </summary>
        public static Picker MapSelectedItem(this Picker picker, string propName, object bindingContext)
        {
            if (bindingContext != picker.BindingContext)
                picker.BindingContext = bindingContext;
            picker.SetBinding(Picker.SelectedItemProperty, propName, BindingMode.TwoWay);
            return picker;
        }

        /// <summary>
        /// For a Span, C# overload resolution picks this overload over the generic
        /// MapText&lt;T&gt;, because a non-generic exact match wins a tie. So the span's own
        /// TextProperty is bound.
        /// </summary>
        public static Span MapText(this Span obj, string propName, object bindingContext)
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(Span.TextProperty, propName, BindingMode.OneWay);
            return obj;
        }

        /// <summary>
        /// One-way only, so moving the slider does not update the source property.
        /// </summary>
        public static Slider MapValue(this Slider obj, string propName, object bindingContext)
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(Slider.ValueProperty, propName, BindingMode.OneWay);
            return obj;
        }

        public static Span MapColor(this Span obj, string propName, object bindingContext)
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(Span.TextColorProperty, propName, BindingMode.OneWay);
            return obj;
        }

        public static Frame MapBorderColor(this Frame obj, string propName, object bindingContext)
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(Frame.BorderColorProperty, propName, BindingMode.OneWay);
            return obj;
        }

        /// <summary>
        /// Binds Label.TextProperty whatever T is. Span and ElroFenNeoButton have their own MapText
        /// overloads, and C# prefers those over this generic one for those types.
        /// </summary>
        public static T MapText<T>(this T obj, string propName, object bindingContext) where T : BindableObject
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(Label.TextProperty, propName, BindingMode.OneWay);
            return obj;
        }

        /// <summary>
        /// Binds the label's FormattedText, which replaces plain Text for display. Use either this
        /// or MapText on a label, not both.
        /// </summary>
        public static T MapFormattedText<T>(this T obj, string propName, object bindingContext) where T : BindableObject
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(Label.FormattedTextProperty, propName, BindingMode.OneWay);
            return obj;
        }

        /// <summary>
        /// Binds AutomationId one-way from the context, so the id can change with the data.
        /// </summary>
        public static T MapAutomationId<T>(this T obj, string propName, object bindingContext) where T : BindableObject
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(Element.AutomationIdProperty, propName, BindingMode.OneWay);
            return obj;
        }

        /// <summary>
        /// Binds the control's CustomProgressProperty instead of setting a fixed value. Compare
        /// Progress below, which sets one through SetProgress.
        /// </summary>
        public static ElroFenProgress MapProgress(this ElroFenProgress obj, string propName, object bindingContext)
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(ElroFenProgress.CustomProgressProperty, propName, BindingMode.OneWay);
            return obj;
        }

        public static T MapPublicManagerGuid<T>(this T obj, string propName, object bindingContext)
            where T : ElroFenLabel
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(ElroFenLabel.PublicManagerGuidProperty, propName, BindingMode.OneWay);
            return obj;
        }

        public static T MapPlayerGuid<T>(this T obj, string propName, object bindingContext) where T : ElroFenLabel
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(ElroFenLabel.PlayerGuidProperty, propName, BindingMode.OneWay);
            return obj;
        }

        public static T MapVmJson<T>(this T obj, string propName, object bindingContext) where T : ElroFenLabel
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(ElroFenLabel.VmJsonProperty, propName, BindingMode.OneWay);
            return obj;
        }

        public static ElroFenNeoButton MapText(this ElroFenNeoButton obj, string propName, object bindingContext)
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(ElroFenNeoButton.CustomTextProperty, propName, BindingMode.OneWay);
            return obj;
        }

        /// <summary>
        /// Two-way color binding whose target depends on the runtime type. An ElroFenNeoButton gets
        /// its CustomTextColorProperty. Anything else gets Label.TextColorProperty. An ElroFenLabel
        /// additionally gets BaseColorProperty bound to the same path. For a Span the non-generic
        /// MapColor(Span) overload is chosen instead, and it binds one-way.
        /// </summary>
        public static T MapColor<T>(this T obj, string propName, object bindingContext) where T : BindableObject
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            if (obj is ElroFenNeoButton button)
            {
                button.SetBinding(ElroFenNeoButton.CustomTextColorProperty, propName, BindingMode.TwoWay);
            }
            else
            {
                obj.SetBinding(Label.TextColorProperty, propName, BindingMode.TwoWay);
                if (obj is ElroFenLabel label) label.SetBinding(ElroFenLabel.BaseColorProperty, propName, BindingMode.TwoWay);
            }

            return obj;
        }

        /// <summary>
        /// One-way background color binding. It works on any BindableObject, but the property is
        /// VisualElement's.
        /// </summary>
        public static T MapBgColor<T>(this T obj, string propName, object bindingContext) where T : BindableObject
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(VisualElement.BackgroundColorProperty, propName, BindingMode.OneWay);
            return obj;
        }

        /// <summary>
        /// The only VisualElement binding here that is two-way, so code that calls Show or Hide on
        /// the element writes IsVisible back to the source property.
        /// </summary>
        public static T MapVisible<T>(this T obj, string propName, object bindingContext) where T : BindableObject
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(VisualElement.IsVisibleProperty, propName, BindingMode.TwoWay);
            return obj;
        }

        public static T MapEnabled<T>(this T obj, string propName, object bindingContext) where T : BindableObject
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(VisualElement.IsEnabledProperty, propName, BindingMode.OneWay);
            return obj;
        }

        public static T MapOpacity<T>(this T obj, string propName, object bindingContext) where T : BindableObject
        {
            if (bindingContext != obj.BindingContext)
                obj.BindingContext = bindingContext;
            obj.SetBinding(VisualElement.OpacityProperty, propName, BindingMode.OneWay);
            return obj;
        }

        /// <summary>
        /// Only sets the color when the condition is true. A false condition leaves whatever color
        /// the label already had and does not restore a default.
        /// </summary>
        public static Label GrayIf(this Label label, bool condition)
        {
            if (condition)
                label.TextColor = Domain.Styling.ColorVeryLightGray;
            return label;
        }

        public static Span GrayIf(this Span span, bool condition)
        {
            if (condition)
                span.TextColor = Domain.Styling.ColorVeryLightGray;

            return span;
        }

        /// <summary>
        /// The text alignment methods that follow move the text inside the label's own box and do
        /// not move the box itself. Unlike most View methods in this class, they have no null
        /// check, so a null label throws NullReferenceException.
        /// </summary>
        public static T TextHorizStart<T>(this T label) where T : Label
        {
            label.HorizontalTextAlignment = TextAlignment.Start;
            return label;
        }

        public static T TextHorizCenter<T>(this T label) where T : Label
        {
            label.HorizontalTextAlignment = TextAlignment.Center;
            return label;
        }

        /// <summary>
        /// A separate overload because Entry is not a Label, so the generic
        /// TextHorizCenter&lt;T&gt; does not apply to it.
        /// </summary>
        public static Entry TextHorizCenter(this Entry entry)
        {
            entry.HorizontalTextAlignment = TextAlignment.Center;
            return entry;
        }

        public static T TextHorizEnd<T>(this T label) where T : Label
        {
            label.HorizontalTextAlignment = TextAlignment.End;
            return label;
        }

        public static T TextVertiCenter<T>(this T label) where T : Label
        {
            label.VerticalTextAlignment = TextAlignment.Center;
            return label;
        }

        /// <summary>
        /// Tail, middle and head truncation keep the text to one line and cut it with an ellipsis
        /// at the end, middle or start. WordWrap and NoWrap that follow set the other line-breaking
        /// modes.
        /// </summary>
        public static T TailTruncate<T>(this T label) where T : Label
        {
            label.LineBreakMode = LineBreakMode.TailTruncation;
            return label;
        }

        public static T MiddleTruncate<T>(this T label) where T : Label
        {
            label.LineBreakMode = LineBreakMode.MiddleTruncation;
            return label;
        }

        public static T HeadTruncate<T>(this T label) where T : Label
        {
            label.LineBreakMode = LineBreakMode.HeadTruncation;
            return label;
        }

        public static T WordWrap<T>(this T label) where T : Label
        {
            label.LineBreakMode = LineBreakMode.WordWrap;
            return label;
        }

        public static T NoWrap<T>(this T label) where T : Label
        {
            label.LineBreakMode = LineBreakMode.NoWrap;
            return label;
        }

        /// <summary>
        /// Sets any text color. The named methods below (Green, Cream, LinkColor, Red) use fixed
        /// colors from Domain.Styling.
        /// </summary>
        public static T Color<T>(this T label, Color color) where T : Label
        {
            label.TextColor = color;
            return label;
        }

        public static T Green<T>(this T label) where T : Label
        {
            label.TextColor = Domain.Styling.ColorGreen;
            return label;
        }

        public static T Cream<T>(this T label) where T : Label
        {
            label.TextColor = Domain.Styling.ColorCream;
            return label;
        }

        public static T LinkColor<T>(this T label) where T : Label
        {
            label.TextColor = Domain.Styling.LinkColor;
            return label;
        }

        public static T Red<T>(this T label) where T : Label
        {
            label.TextColor = Domain.Styling.ColorRed;
            return label;
        }

        /// <summary>
        /// Switches to an icon font family by name and also forces NoWrap, so a glyph string is
        /// never broken across lines. The Span variants further down only set the family.
        /// </summary>
        public static T FaRegular<T>(this T label) where T : Label
        {
            label.FontFamily = "FaRegular";
            label.LineBreakMode = LineBreakMode.NoWrap;
            return label;
        }

        public static T FaSolid<T>(this T label) where T : Label
        {
            label.FontFamily = "FaSolid";
            label.LineBreakMode = LineBreakMode.NoWrap;
            return label;
        }

        public static T FaBrand<T>(this T label) where T : Label
        {
            label.FontFamily = "FaBrands";
            label.LineBreakMode = LineBreakMode.NoWrap;
            return label;
        }

        /// <summary>
        /// The button overloads call the control's own FontFamily method instead of setting a
        /// property.
        /// </summary>
        public static ElroFenNeoButton FaSolid(this ElroFenNeoButton button)
        {
            button.FontFamily("FaSolid");
            return button;
        }

        /// <summary>
        /// Passes the value to the control's SetTextMarginTop and returns the button. The button's
        /// own Margin is left unchanged.
        /// </summary>
        public static ElroFenNeoButton TextMarginTop(this ElroFenNeoButton button, double margin)
        {
            button.SetTextMarginTop(margin);
            return button;
        }

        public static ElroFenNeoButton FaBrand(this ElroFenNeoButton button)
        {
            button.FontFamily("FaBrands");
            return button;
        }

        public static T Upper<T>(this T element) where T : Label
        {
            element.TextTransform = TextTransform.Uppercase;
            return element;
        }

        /// <summary>
        /// Combines uppercase with a fixed size of 13.5. Upper alone keeps the current size.
        /// TextTransform changes only how the text is shown, not the Text value.
        /// </summary>
        public static T UpperSmall<T>(this T label) where T : Label
        {
            label.TextTransform = TextTransform.Uppercase;
            label.FontSize = 13.5;
            return label;
        }

        public static T Mono<T>(this T label) where T : Label
        {
            label.FontFamily = "fontmono";
            return label;
        }

        public static T MonoBold<T>(this T label) where T : Label
        {
            label.FontFamily = "fontmonobold";
            return label;
        }

        /// <summary>
        /// Span counterparts of the icon font methods. A span has no LineBreakMode, so the label
        /// that holds it decides how lines break.
        /// </summary>
        public static Span FaSolid(this Span span)
        {
            span.FontFamily = "FaSolid";
            return span;
        }

        public static Span FaBrand(this Span span)
        {
            span.FontFamily = "FaBrands";
            return span;
        }

        public static Span FaRegular(this Span span)
        {
            span.FontFamily = "FaRegular";
            return span;
        }

        /// <summary>
        /// Changes the size relative to the current value, so calls add up. Three calls to Smaller
        /// on a 14 span give 11. A span whose FontSize was never set starts from its default size.
        /// </summary>
        public static Span Smaller(this Span span)
        {
            span.FontSize -= 1;
            return span;
        }

        public static Span Bigger(this Span span)
        {
            span.FontSize += 1;
            return span;
        }

        public static Span Color(this Span span, Color color)
        {
            span.TextColor = color;
            return span;
        }

        public static Span Green(this Span span)
        {
            span.TextColor = Domain.Styling.ColorGreen;
            return span;
        }

        public static Span Cream(this Span span)
        {
            span.TextColor = Domain.Styling.ColorCream;
            return span;
        }

        public static Span Blue(this Span span)
        {
            span.TextColor = Domain.Styling.ColorBlue;
            return span;
        }

        public static Span Orange(this Span span)
        {
            span.TextColor = Domain.Styling.ColorOrange;
            return span;
        }

        public static Span LightGray(this Span span)
        {
            span.TextColor = Domain.Styling.ColorLightGray;
            return span;
        }

        public static Span LighterGray(this Span span)
        {
            span.TextColor = Domain.Styling.ColorLighterGray;
            return span;
        }

        public static Span VeryLightGray(this Span span)
        {
            span.TextColor = Domain.Styling.ColorVeryLightGray;
            return span;
        }

        public static Span LinkColor(this Span span)
        {
            span.TextColor = Domain.Styling.LinkColor;
            return span;
        }

        public static Span Red(this Span span)
        {
            span.TextColor = Domain.Styling.ColorRed;
            return span;
        }

        public static Span Strikethrough(this Span span)
        {
            span.TextDecorations = TextDecorations.Strikethrough;
            return span;
        }

        /// <summary>
        /// Restricted to Layout&lt;View&gt;, because Padding exists on layouts and not on every
        /// View.
        /// </summary>
        public static T Padding<T>(this T layout, Thickness padding) where T : Layout<View>
        {
            layout.Padding = padding;
            return layout;
        }

        /// <summary>
        /// Label counterparts of the Span Smaller and Bigger: each call changes the size by exactly
        /// 1 and the steps add up.
        /// </summary>
        public static T Smaller<T>(this T label) where T : Label
        {
            label.FontSize -= 1;
            return label;
        }

        public static T Bigger<T>(this T label) where T : Label
        {
            label.FontSize += 1;
            return label;
        }

        /// <summary>
        /// Replaces all four sides at once. Despite the name, the Thickness overload is limited to
        /// layouts, while the four-value overload below accepts any View.
        /// </summary>
        public static T Margin<T>(this T layout, Thickness margin) where T : Layout<View>
        {
            layout.Margin = margin;
            return layout;
        }

        public static T Margin<T>(this T view, double left, double top, double right, double bottom) where T : View
        {
            view.Margin = new Thickness(left, top, right, bottom);
            return view;
        }

        /// <summary>
        /// Works on any VisualElement, not only View, and sets the color directly with no binding.
        /// </summary>
        public static T BgColor<T>(this T element, Color color) where T : VisualElement
        {
            element.BackgroundColor = color;
            return element;
        }

        /// <summary>
        /// Sets an absolute size, which replaces any earlier Smaller, Bigger or Promote
        /// adjustments.
        /// </summary>
        public static T FontSize<T>(this T element, double fontSize) where T : Label
        {
            element.FontSize = fontSize;
            return element;
        }

        public static Span FontSize(this Span span, double fontSize)
        {
            span.FontSize = fontSize;
            return span;
        }

        /// <summary>
        /// Sets the family by name only. If the name is not registered, the platform falls back to
        /// another font.
        /// </summary>
        public static Span Font(this Span span, string font)
        {
            span.FontFamily = font;
            return span;
        }

        /// <summary>
        /// Puts the label in a StackLayout that fills its width, with no spacing, margin or
        /// padding. It then calls the layout overload with only the border color, so the other
        /// options keep their defaults.
        /// </summary>
        public static Frame ToSmoothFrame<T>(this T label, Color? borderColor = null) where T : Label
        {
            var contents = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                Children = { label }
            };
            return contents.ToSmoothFrame(borderColor);
        }

        /// <summary>
        /// Builds a rounded frame around the contents, with an inner StackLayout that adds a margin
        /// of 6,4,6,6. Order matters: top line, contents, bottom line. With addTopAndBottomBorders,
        /// 1-unit orange BoxViews fill the width above and below the contents. The default
        /// sizeRequestWidth of -1 leaves WidthRequest unset, so the frame sizes itself.
        /// </summary>
        public static Frame ToSmoothFrame(this Layout<View> contents, Color? borderColor = null,
            bool addTopAndBottomBorders = false, int cornerRadius = 2, bool hasShadow = true, double padding = 0, double sizeRequestWidth = -1)
        {
            var stackLayout = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(6, 4, 6, 6),
                Padding = new Thickness(0)
            };
            if (addTopAndBottomBorders)
                stackLayout.Add(new BoxView
                {
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Domain.Styling.ColorOrange
                });
            // Setting the contents' background to Color.Default lets the frame's own background
            // show through behind them. Any earlier BgColor on the contents is lost here.
            stackLayout.Add(contents.BgColor(Xamarin.Forms.Color.Default));
            if (addTopAndBottomBorders)
                stackLayout.Add(new BoxView
                {
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Domain.Styling.ColorOrange
                });
            // With no borderColor argument, the border uses ColorDarkestGray. The frame's
            // background comes from the hex string, not from a Styling constant. The bottom margin
            // of 2 keeps stacked frames apart.
            return new Frame
            {
                BorderColor = borderColor ?? Domain.Styling.ColorDarkestGray,
                CornerRadius = cornerRadius,
                Padding = new Thickness(padding),
                Margin = new Thickness(0, 0, 0, 2),
                HasShadow = hasShadow,
                WidthRequest = sizeRequestWidth,
                BackgroundColor = Xamarin.Forms.Color.FromHex("#930c0c0c"),
                Content = stackLayout
            };
        }

        /// <summary>
        /// Sets a fixed value through the control's SetProgress. MapProgress is the bound
        /// alternative.
        /// </summary>
        public static ElroFenProgress Progress(this ElroFenProgress progressBar, double progress)
        {
            progressBar.SetProgress(progress);
            return progressBar;
        }

        /// <summary>
        /// Sets the value directly. Slider clamps it to its Minimum and Maximum, so set those
        /// before calling this.
        /// </summary>
        public static Slider Value(this Slider slider, double value)
        {
            slider.Value = value;
            return slider;
        }

        public static Span AutomationId(this Span span, string id)
        {
            span.AutomationId = id;
            return span;
        }

        /// <summary>
        /// Sets any opacity from 0 to 1. Invisible and Visible are the fixed 0 and 1 cases. Unlike
        /// FadeToAsync, it does not animate.
        /// </summary>
        public static T Opacity<T>(this T view, double opacity) where T : View
        {
            if (view == null)
                return null;
            view.Opacity = opacity;
            return view;
        }

        public static T AutomationId<T>(this T view, string id) where T : View
        {
            if (view == null)
                return null;
            view.AutomationId = id;
            return view;
        }
        
        /// <summary>
        /// Turns a number into a proportional grid size. For example, columns 1.0.AsGridStar() and
        /// 2.0.AsGridStar() split 300 spare units into 100 and 200.
        /// </summary>
        public static GridLength AsGridStar(this double value)
        {
            return new GridLength(value, GridUnitType.Star);
        }

        public static ElroFenGrid RowSpacing(this ElroFenGrid grid, double rowSpacing)
        {
            grid.RowSpacing = rowSpacing;
            return grid;
        }
        
        /// <summary>
        /// Sets a fixed row spacing of 5. RowSpacing above takes any value.
        /// </summary>
        public static ElroFenGrid SomeRowSpacing(this ElroFenGrid grid)
        {
            grid.RowSpacing = 5;
            return grid;
        }
    }
}
