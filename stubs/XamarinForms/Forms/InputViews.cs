// Stand-in for Xamarin.Forms input views (not served here). The host acts as the user: setting Text, Value,
// SelectedIndex or IsChecked raises the change event; Send... methods raise the rest.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create<Entry, string>(nameof(Text), null, BindingMode.TwoWay,
            (b, o, n) => ((Entry)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get; set; }
        public Color PlaceholderColor { get; set; } = Color.Default;
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; } = 14.0;
        public TextAlignment HorizontalTextAlignment { get; set; }
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public bool IsPassword { get; set; }
        public bool IsSpellCheckEnabled { get; set; } = true;
        public bool IsTextPredictionEnabled { get; set; } = true;
        public int MaxLength { get; set; } = int.MaxValue;
        public int CursorPosition { get; set; }
        public ReturnType ReturnType { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;

        /// <summary>The user pressed the return key.</summary>
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class Slider : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create<Slider, double>(nameof(Value), 0.0, BindingMode.TwoWay,
            (b, o, n) => ((Slider)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)));
        private double _minimum, _maximum = 1;

        /// <summary>
        /// Nothing here keeps Minimum below Maximum, unlike Xamarin.Forms, which throws
        /// ArgumentException. Instead Clamp caps at the larger of the two, so with Minimum 5 and
        /// Maximum 1 every Value becomes 5.
        /// </summary>
        public double Minimum { get => _minimum; set { _minimum = value; SetValueCore(ValueProperty, Clamp(Value)); } }
        public double Maximum { get => _maximum; set { _maximum = value; SetValueCore(ValueProperty, Clamp(Value)); } }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, Clamp(value)); }
        public Color ThumbColor { get; set; } = Color.Default;
        public ICommand DragCompletedCommand { get; set; }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        private double Clamp(double value) => Math.Clamp(value, Minimum, Math.Max(Minimum, Maximum));

        /// <summary>The user let go of the thumb (after setting Value).</summary>
        public void SendDragCompleted()
        {
            if (DragCompletedCommand?.CanExecute(null) == true) DragCompletedCommand.Execute(null);
        }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double oldValue, double newValue) { OldValue = oldValue; NewValue = newValue; }
        public double OldValue { get; }
        public double NewValue { get; }
    }

    /// <summary>Items holds the shown texts (from ItemsSource through ItemDisplayBinding when a source is set).</summary>
    public class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create<Picker, IList>(nameof(ItemsSource),
            propertyChanged: (b, o, n) => ((Picker)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        /// <summary>
        /// Nothing coerces the index here. A SelectedIndex past the items, say 10 with 3 items, is
        /// kept, and only SelectedItem turns null. Xamarin.Forms clamps the index to the range -1
        /// to Items.Count - 1.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create<Picker, int>(nameof(SelectedIndex), -1, BindingMode.TwoWay,
            (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create<Picker, object>(nameof(SelectedItem), null, BindingMode.TwoWay,
            (b, o, n) => ((Picker)b).SelectedIndex = ((Picker)b).IndexOf(n));
        private BindingBase _itemDisplayBinding;

        public Picker()
        {
            var items = new ObservableCollection<string>();
            items.CollectionChanged += (s, e) => { if (ItemsSource == null) SelectedIndex = Math.Min(SelectedIndex, Items.Count - 1); };
            Items = items;
        }

        public IList<string> Items { get; }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public BindingBase ItemDisplayBinding { get => _itemDisplayBinding; set { _itemDisplayBinding = value; ResetItems(); } }
        public string Title { get; set; }
        public Color TitleColor { get; set; } = Color.Default;
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; } = 14.0;
        public TextAlignment HorizontalTextAlignment { get; set; }

        public event EventHandler SelectedIndexChanged;

        private int IndexOf(object item) => ItemsSource != null ? ItemsSource.IndexOf(item) : Items.IndexOf(item as string);

        private void OnSelectedIndexChanged()
        {
            var i = SelectedIndex;
            var count = ItemsSource?.Count ?? Items.Count;
            SelectedItem = i < 0 || i >= count ? null : ItemsSource != null ? ItemsSource[i] : Items[i];
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnItemsSourceChanged(INotifyCollectionChanged oldSource, INotifyCollectionChanged newSource)
        {
            if (oldSource != null) oldSource.CollectionChanged -= OnItemsSourceCollectionChanged;
            if (newSource != null) newSource.CollectionChanged += OnItemsSourceCollectionChanged;
            ResetItems();
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ResetItems();

        private void ResetItems()
        {
            if (ItemsSource == null) return;
            Items.Clear();
            foreach (var item in ItemsSource) Items.Add(DisplayText(item));
            // the selected item keeps its place; else the selection keeps its index as far as the new items reach
            var i = IndexOf(SelectedItem);
            if (i < 0) i = Math.Min(SelectedIndex, ItemsSource.Count - 1);
            if (i == SelectedIndex) SelectedItem = i < 0 ? null : ItemsSource[i];
            else SelectedIndex = i;
        }

        private string DisplayText(object item)
        {
            // Only the Path of a Binding is read, so its Converter and StringFormat are ignored.
            // Any other BindingBase shows the item's ToString. Xamarin.Forms applies the whole
            // binding.
            var path = (ItemDisplayBinding as Binding)?.Path;
            var value = path == null || item == null ? item : BindingExpression.FindProperty(item.GetType(), path)?.GetValue(item);
            return value?.ToString();
        }
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create<CheckBox, bool>(nameof(IsChecked), false, BindingMode.TwoWay,
            (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color Color { get; set; } = Color.Default;

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    /// <summary>Checking one unchecks the others with the same GroupName under the same root element.</summary>
    public class RadioButton : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create<RadioButton, bool>(nameof(IsChecked), false, BindingMode.TwoWay,
            (b, o, n) => ((RadioButton)b).OnIsCheckedChanged((bool)n));

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public string GroupName { get; set; }

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        private void OnIsCheckedChanged(bool value)
        {
            // A null GroupName unchecks nothing here. Xamarin.Forms puts RadioButtons that have no
            // GroupName and share a parent into one group.
            if (value && GroupName != null)
            {
                Element root = this;
                while (root.Parent != null) root = root.Parent;
                foreach (var other in root.Descendants().OfType<RadioButton>().Where(r => r != this && r.GroupName == GroupName))
                    other.IsChecked = false;
            }
            CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
        }
    }
}
