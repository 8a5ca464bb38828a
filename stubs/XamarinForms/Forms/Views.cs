// Stand-in for Xamarin.Forms views (not served here): text, images and boxes keep their values; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create<Label, string>(nameof(Text),
            propertyChanged: (b, o, n) => { if (n != null) ((Label)b).SetValueCore(FormattedTextProperty, null); });
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create<Label, FormattedString>(nameof(FormattedText),
            propertyChanged: (b, o, n) =>
            {
                var label = (Label)b;
                label.Release(o as Element);
                label.Adopt(n as Element);
                if (n != null) label.SetValueCore(TextProperty, null);
            });
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create<Label, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create<Label, double>(nameof(FontSize), 14.0);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create<Label, string>(nameof(FontFamily));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create<Label, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create<Label, TextAlignment>(nameof(VerticalTextAlignment));
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create<Label, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.WordWrap);
        public static readonly BindableProperty TextTransformProperty = BindableProperty.Create<Label, TextTransform>(nameof(TextTransform));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        /// <summary>Kept only; Text stays as set (the host may apply the transform when it shows the text).</summary>
        public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }

        public override IEnumerable<Element> LogicalChildren => new Element[] { FormattedText }.Concat(base.LogicalChildren);
    }

    public class FormattedString : Element
    {
        public FormattedString() { Spans = new ElementList<Span>(this); }

        public IList<Span> Spans { get; }

        public override IEnumerable<Element> LogicalChildren => Spans;

        /// <summary>The spans' texts one after the other.</summary>
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));

        public static implicit operator FormattedString(string text) => new FormattedString { Spans = { new Span { Text = text } } };
    }

    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create<Span, string>(nameof(Text), "");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create<Span, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create<Span, double>(nameof(FontSize), 14.0);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create<Span, string>(nameof(FontFamily));

        public Span() { GestureRecognizers = new ElementList<IGestureRecognizer>(this); }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextDecorations TextDecorations { get; set; }
        public double CharacterSpacing { get; set; }
        public IList<IGestureRecognizer> GestureRecognizers { get; }

        public override IEnumerable<Element> LogicalChildren => GestureRecognizers.OfType<Element>();
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create<BoxView, Color>(nameof(Color), Color.Default);

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public CornerRadius CornerRadius { get; set; }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create<Image, ImageSource>(nameof(Source));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get; set; }
        public bool IsOpaque { get; set; }
    }

    /// <summary>
    /// Only the image source is kept. There is no Clicked event or command, while Xamarin.Forms'
    /// ImageButton raises Clicked when tapped.
    /// </summary>
    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create<ImageButton, ImageSource>(nameof(Source));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public bool IsOpaque { get; set; }
    }

    /// <summary>
    /// This button has no text, Clicked event or command. In Xamarin.Forms a Button shows text and
    /// raises Clicked when tapped.
    /// </summary>
    public class Button : View { }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        /// <summary>
        /// Every non-null string becomes a file source here. Xamarin.Forms turns an absolute URI
        /// whose scheme is not "file" into a URI image source instead.
        /// </summary>
        public static implicit operator ImageSource(string file) => file == null ? null : FromFile(file);
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString() => File;

        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };

        public static implicit operator string(FileImageSource source) => source?.File;
    }

    public static class AutomationProperties
    {
        public static readonly BindableProperty NameProperty = BindableProperty.Create<VisualElement, string>("Name");

        public static void SetName(BindableObject bindable, string value) => bindable.SetValue(NameProperty, value);
    }
}
