// Stand-in for Xamarin.Forms views (not served here).
using System;

namespace Xamarin.Forms
{
    public class StackLayout : Layout<View> { }
    public class Grid : Layout<View> { }
    public class ScrollView : Layout { }
    public class Frame : ContentView { }
    public class Label : View { }
    public class Span : Element { }
    public class FormattedString : Element { }
    public class BoxView : View { }
    public class Image : View { }
    public class ImageButton : View { }
    public class Button : View { }
    public class Entry : View { }
    public class Editor : View { }
    public class Slider : View { }
    public class Picker : View { }
    public class CheckBox : View { }
    public class Switch : View { }
    public class RadioButton : View { }
    public class ActivityIndicator : View { }
    public class MultiPage<T> : Page where T : Page { }
    public class TabbedPage : MultiPage<Page> { protected virtual void OnCurrentPageChanged() { } }
    public class SwipeGestureRecognizer : Element { }
    public class TapGestureRecognizer : Element { }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double oldValue, double newValue) { OldValue = oldValue; NewValue = newValue; }
        public double OldValue { get; }
        public double NewValue { get; }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public abstract class ImageSource : Element { }
    public class FileImageSource : ImageSource { public string File { get; set; } }
}
