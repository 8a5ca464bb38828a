// Stand-in for Xamarin.Forms (not served here): bindable properties and bindings of the in-memory element tree.
// Only what the app calls; written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms.StandIn;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        private BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode,
            BindingPropertyChangedDelegate changed)
        {
            PropertyName = name; ReturnType = returnType; DeclaringType = declaringType; DefaultBindingMode = mode;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
            PropertyChanged = changed;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);

        internal static BindableProperty Create<TDeclarer, TValue>(string propertyName, object defaultValue = null,
            BindingMode mode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
            => new BindableProperty(propertyName, typeof(TValue), typeof(TDeclarer), defaultValue, mode, propertyChanged);
    }

    public class BindableObject : INotifyPropertyChanged
    {
        private readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        private readonly Dictionary<BindableProperty, BindingExpression> _bindings = new Dictionary<BindableProperty, BindingExpression>();
        private object _bindingContext;
        private bool _bindingContextSetHere;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Inherited from the parent element unless set on this object.</summary>
        public object BindingContext
        {
            get => _bindingContext;
            set { _bindingContextSetHere = value != null; SetBindingContext(value); }
        }

        internal void InheritBindingContext(object context)
        {
            if (!_bindingContextSetHere) SetBindingContext(context);
        }

        private void SetBindingContext(object context)
        {
            if (ReferenceEquals(_bindingContext, context)) return;
            _bindingContext = context;
            foreach (var binding in _bindings.Values.ToList()) binding.Apply();
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged() { }

        public object GetValue(BindableProperty property)
            => _values.TryGetValue(property, out var v) ? v : property.DefaultValue;

        /// <summary>A value set by code replaces a one-way binding; a two-way binding passes it on to its source.</summary>
        public void SetValue(BindableProperty property, object value)
        {
            if (_bindings.TryGetValue(property, out var binding))
            {
                if (binding.Mode == BindingMode.OneWay || binding.Mode == BindingMode.OneTime) RemoveBinding(property);
                else if (!binding.IsApplying) { SetValueCore(property, value); binding.PushBack(); return; }
            }
            SetValueCore(property, value);
        }

        internal void SetValueCore(BindableProperty property, object value)
        {
            var old = GetValue(property);
            _values[property] = value;
            if (Equals(old, value)) return;
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            // Only a Binding is taken here: any other BindingBase fails this cast with
            // InvalidCastException, while Xamarin.Forms accepts other kinds of binding too.
            var expression = new BindingExpression(this, targetProperty, (Binding)binding);
            _bindings[targetProperty] = expression;
            expression.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (_bindings.Remove(property, out var old)) old.Detach();
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter;
            StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    /// <summary>
    /// One live binding: follows the path from the source (Binding.Source or the target's BindingContext), listens to
    /// PropertyChanged along it and sets the target; a change from another thread is applied on the main thread.
    /// </summary>
    internal sealed class BindingExpression
    {
        private readonly BindableObject _target;
        private readonly BindableProperty _property;
        private readonly Binding _binding;
        private readonly List<INotifyPropertyChanged> _listened = new List<INotifyPropertyChanged>();
        private object _leaf;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            _target = target; _property = property; _binding = binding;
            Mode = binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
        }

        public BindingMode Mode { get; }
        public bool IsApplying { get; private set; }

        /// <summary>
        /// Paths are split on dots only, so an indexed step such as Items[0] is sought as a
        /// property of that whole name and is not found, whereas Xamarin.Forms paths also take
        /// indexers.
        /// </summary>
        private string[] Parts => string.IsNullOrEmpty(_binding.Path) || _binding.Path == "."
            ? new string[0] : _binding.Path.Split('.');

        public void Apply()
        {
            Detach();
            var value = Resolve(out _leaf, out var found);
            if (!found || Mode == BindingMode.OneWayToSource) return;
            if (_binding.Converter != null)
                value = _binding.Converter.Convert(value, _property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentCulture);
            if (_binding.StringFormat != null && _property.ReturnType == typeof(string))
                value = string.Format(_binding.StringFormat, value);
            IsApplying = true;
            try { _target.SetValueCore(_property, ConvertTo(value, _property)); }
            finally { IsApplying = false; }
        }

        private object Resolve(out object leaf, out bool found)
        {
            var current = _binding.Source ?? _target.BindingContext;
            var parts = Parts;
            leaf = current; found = current != null;
            for (var i = 0; found && i < parts.Length; i++)
            {
                if (current is INotifyPropertyChanged npc && Mode != BindingMode.OneTime)
                {
                    npc.PropertyChanged += OnSourceChanged;
                    _listened.Add(npc);
                }
                leaf = current;
                var prop = FindProperty(current.GetType(), parts[i]);
                if (prop == null) { found = false; return null; }
                current = prop.GetValue(current);
                if (current == null && i < parts.Length - 1) { found = false; return null; }
            }
            return current;
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && !Parts.Contains(e.PropertyName)) return;
            if (MainLoop.IsMainThread) Apply();
            else MainLoop.Post(Apply);
        }

        /// <summary>Two-way: the target's new value goes back to the source property.</summary>
        public void PushBack()
        {
            var parts = Parts;
            if (_leaf == null || parts.Length == 0) return;
            var prop = FindProperty(_leaf.GetType(), parts[parts.Length - 1]);
            if (prop?.SetMethod == null || !prop.SetMethod.IsPublic) return;
            var value = _target.GetValue(_property);
            if (_binding.Converter != null)
                value = _binding.Converter.ConvertBack(value, prop.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentCulture);
            IsApplying = true;
            try { prop.SetValue(_leaf, ConvertTo(value, prop.PropertyType, null)); }
            catch (ArgumentException) { }
            finally { IsApplying = false; }
        }

        public void Detach()
        {
            foreach (var npc in _listened) npc.PropertyChanged -= OnSourceChanged;
            _listened.Clear();
        }

        /// <summary>The most derived public property of that name (a property hidden with 'new' is passed over).</summary>
        internal static PropertyInfo FindProperty(Type type, string name)
            => type.GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);

        private static object ConvertTo(object value, BindableProperty property) => ConvertTo(value, property.ReturnType, property.DefaultValue);

        internal static object ConvertTo(object value, Type type, object fallback)
        {
            if (value == null) return type.IsValueType ? fallback : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return value.ToString();
            var implicitOp = type.GetMethods().Concat(value.GetType().GetMethods())
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type
                                     && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (implicitOp != null) return implicitOp.Invoke(null, new[] { value });
            try { return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.CurrentCulture); }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException) { return fallback; }
        }
    }
}
