// Stand-in for Xamarin.Forms (not served here): an in-memory element tree with no drawing.
// Only what the app calls; written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public class BindableProperty
    {
        public string PropertyName { get; }
        public Type ReturnType { get; }
        public object DefaultValue { get; }
        public Action<BindableObject, object, object> PropertyChanged { get; }

        private BindableProperty(string name, Type type, object defaultValue, Action<BindableObject, object, object> changed)
        {
            PropertyName = name; ReturnType = type; DefaultValue = defaultValue; PropertyChanged = changed;
        }

        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, object validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
            => new BindableProperty(propertyName, returnType, defaultValue,
                propertyChanged == null ? null : (b, o, n) => propertyChanged(b, o, n));
    }

    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public class BindableObject : INotifyPropertyChanged
    {
        private readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        private object _bindingContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => _bindingContext;
            set { _bindingContext = value; OnPropertyChanged(); }
        }

        public object GetValue(BindableProperty property)
            => _values.TryGetValue(property, out var v) ? v : property.DefaultValue;

        public void SetValue(BindableProperty property, object value)
        {
            var old = GetValue(property);
            _values[property] = value;
            if (Equals(old, value)) return;
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class Element : BindableObject
    {
        public Element Parent { get; set; }
        public string AutomationId { get; set; }
        public string StyleId { get; set; }
    }

    public class VisualElement : Element
    {
    }

    public class View : VisualElement
    {
    }

    public abstract class Layout : View
    {
    }

    public abstract class Layout<T> : Layout where T : View
    {
    }

    public class Page : VisualElement
    {
        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
    }

    public class ContentPage : Page
    {
    }

    public class ContentView : Layout
    {
    }

    public class ContentPresenter : Layout
    {
    }

    public class Application : Element
    {
    }
}
