// Stand-in for Xamarin.Forms (not served here): elements of the in-memory tree, their parents and visual properties.
// Nothing is drawn or measured: Height is the requested height.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    public class Element : BindableObject
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create<Element, string>(nameof(AutomationId));

        private Element _parent;

        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }

        /// <summary>Set when the element is added to a layout, page, label or application.</summary>
        public Element Parent
        {
            get => _parent;
            set { _parent = value; InheritBindingContext(value?.BindingContext); }
        }

        /// <summary>The elements held by this one (content, children, spans, gesture recognizers), in tree order.</summary>
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        public IEnumerable<Element> Descendants()
            => LogicalChildren.Where(c => c != null).SelectMany(c => new[] { c }.Concat(c.Descendants()));

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren.Where(c => c != null)) child.InheritBindingContext(BindingContext);
            base.OnBindingContextChanged();
        }

        internal void Adopt(Element child) { if (child != null) child.Parent = this; }

        internal void Release(Element child) { if (child != null && child.Parent == this) child.Parent = null; }
    }

    /// <summary>A list whose items get this owner as their parent while they are in it.</summary>
    internal sealed class ElementList<T> : Collection<T>
    {
        private readonly Element _owner;
        private readonly Action _changed;

        public ElementList(Element owner, Action changed = null) { _owner = owner; _changed = changed; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _owner.Adopt(item as Element);
            _changed?.Invoke();
        }

        protected override void SetItem(int index, T item)
        {
            _owner.Release(this[index] as Element);
            base.SetItem(index, item);
            _owner.Adopt(item as Element);
            _changed?.Invoke();
        }

        protected override void RemoveItem(int index)
        {
            _owner.Release(this[index] as Element);
            base.RemoveItem(index);
            _changed?.Invoke();
        }

        protected override void ClearItems()
        {
            foreach (var item in this) _owner.Release(item as Element);
            base.ClearItems();
            _changed?.Invoke();
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create<VisualElement, bool>(nameof(IsVisible), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create<VisualElement, bool>(nameof(IsEnabled), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create<VisualElement, double>(nameof(Opacity), 1.0);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create<VisualElement, Color>(nameof(BackgroundColor), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create<VisualElement, double>(nameof(WidthRequest), -1.0);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create<VisualElement, double>(nameof(HeightRequest), -1.0);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create<VisualElement, bool>(nameof(InputTransparent));
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create<VisualElement, double>(nameof(Scale), 1.0);
        public static readonly BindableProperty ScaleXProperty = BindableProperty.Create<VisualElement, double>(nameof(ScaleX), 1.0);
        public static readonly BindableProperty ScaleYProperty = BindableProperty.Create<VisualElement, double>(nameof(ScaleY), 1.0);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create<VisualElement, double>(nameof(Rotation));
        public static readonly BindableProperty RotationYProperty = BindableProperty.Create<VisualElement, double>(nameof(RotationY));
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create<VisualElement, double>(nameof(TranslationX));
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create<VisualElement, double>(nameof(TranslationY));

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double RotationY { get => (double)GetValue(RotationYProperty); set => SetValue(RotationYProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }

        public double Height => HeightRequest;

        public event EventHandler<FocusEventArgs> Focused;

        /// <summary>Takes the focus (as a tap on the element would) and raises Focused.</summary>
        public bool Focus()
        {
            // Here Focused is always raised and true is always returned, and IsFocused is never
            // changed. In Xamarin.Forms, Focus asks the platform renderer through
            // FocusChangeRequested and returns false when no renderer answers. Focused is raised
            // only once the platform reports the focus.
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public interface IVisualElementController
    {
        void NativeSizeChanged();
    }

    public class View : VisualElement, IVisualElementController
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create<View, Thickness>(nameof(Margin));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create<View, LayoutOptions>(nameof(HorizontalOptions));
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create<View, LayoutOptions>(nameof(VerticalOptions));

        public View() { GestureRecognizers = new ElementList<IGestureRecognizer>(this); }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers { get; }

        public override IEnumerable<Element> LogicalChildren => GestureRecognizers.OfType<Element>();

        /// <summary>
        /// This is empty in the stub. In Xamarin.Forms it invalidates the element's measure, so its
        /// layout runs again.
        /// </summary>
        void IVisualElementController.NativeSizeChanged() { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target) { Handler = handler; Target = target; }
        public Type Handler { get; }
        public Type Target { get; }
    }
}
