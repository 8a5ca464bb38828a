// Stand-in for Xamarin.Forms value types and enums (not served here).
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color : IEquatable<Color>
    {
        // Components 0..1; the default colour (let the element choose) is kept as all -1.
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        /// <summary>
        /// Components are kept as given. Xamarin.Forms clamps each one to 0..1 in this constructor,
        /// so r = 1.5 stays 1.5 here but becomes 1 there, and new Color(-1, -1, -1, -1) counts as
        /// Default only in this stub.
        /// </summary>
        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(double r, double g, double b) : this(r, g, b, 1) { }

        public bool IsDefault => R == -1 && G == -1 && B == -1 && A == -1;

        public static Color Default => new Color(-1, -1, -1, -1);
        public static Color Transparent => FromRgba(255, 255, 255, 0);
        public static Color Black => FromRgb(0, 0, 0);
        public static Color Red => FromRgb(255, 0, 0);
        public static Color DarkRed => FromRgb(139, 0, 0);
        public static Color Yellow => FromRgb(255, 255, 0);
        public static Color GreenYellow => FromRgb(173, 255, 47);
        public static Color Goldenrod => FromRgb(218, 165, 32);
        public static Color SandyBrown => FromRgb(244, 164, 96);

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        // #RGB, #ARGB, #RRGGBB or #AARRGGBB (the '#' may be left out).
        public static Color FromHex(string hex)
        {
            string h = (hex ?? string.Empty).Trim().TrimStart('#');
            if (h.Length == 3 || h.Length == 4)
            {
                h = string.Concat(Array.ConvertAll(h.ToCharArray(), c => new string(c, 2)));
            }

            if (h.Length != 6 && h.Length != 8
                || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
            {
                return Default;
            }

            int a = h.Length == 8 ? (int)(v >> 24) & 0xFF : 255;
            return FromRgba((int)(v >> 16) & 0xFF, (int)(v >> 8) & 0xFF, (int)v & 0xFF, a);
        }

        public static implicit operator Color(System.Drawing.Color color) =>
            color.IsEmpty ? Default : FromRgba(color.R, color.G, color.B, color.A);

        public static implicit operator System.Drawing.Color(Color color) =>
            color.IsDefault
                ? System.Drawing.Color.Empty
                : System.Drawing.Color.FromArgb(ToByte(color.A), ToByte(color.R), ToByte(color.G), ToByte(color.B));

        private static int ToByte(double component) => (int)Math.Round(Math.Clamp(component, 0, 1) * 255);

        public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);
        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        /// <summary>
        /// Gives "#AARRGGBB", so FromRgb(255, 0, 0) gives "#FFFF0000", and gives "Default" for the
        /// default colour. Xamarin.Forms instead writes a bracketed list of components.
        /// </summary>
        public override string ToString() =>
            IsDefault ? "Default" : $"#{ToByte(A):X2}{ToByte(R):X2}{ToByte(G):X2}{ToByte(B):X2}";
    }

    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
    }

    public struct CornerRadius
    {
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }

        public CornerRadius(double uniformRadius)
        {
            TopLeft = TopRight = BottomLeft = BottomRight = uniformRadius;
        }

        public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public GridLength(double value) : this(value, GridUnitType.Absolute) { }

        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }

        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public class Easing
    {
        private readonly Func<double, double> _easingFunc;

        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing CubicIn = new Easing(x => x * x * x);
        public static readonly Easing CubicOut = new Easing(x => 1 - Math.Pow(1 - x, 3));
        public static readonly Easing SpringOut = new Easing(x => (x - 1) * (x - 1) * ((1.70158 + 1) * (x - 1) + 1.70158) + 1);

        public Easing(Func<double, double> easingFunc)
        {
            _easingFunc = easingFunc;
        }

        public double Ease(double v) => _easingFunc(v);
    }

    // Kinds of on-screen keyboard an entry or prompt asks for.
    public class Keyboard
    {
        public static Keyboard Default { get; } = new Keyboard();
        public static Keyboard Numeric { get; } = new Keyboard();
    }

    public enum ReturnType { Default, Done, Go, Next, Search, Send }

    public enum TextAlignment { Start, Center, End }

    /// <summary>
    /// Xamarin.Forms also has CharacterWrap between WordWrap and HeadTruncation, so from
    /// HeadTruncation on the numbers here are one lower than there.
    /// </summary>
    public enum LineBreakMode { NoWrap, WordWrap, HeadTruncation, TailTruncation, MiddleTruncation }

    [Flags]
    public enum TextDecorations { None = 0, Strikethrough = 2 }

    /// <summary>
    /// In Xamarin.Forms the enum also has Default and Lowercase, which makes Uppercase 3 there
    /// rather than 1.
    /// </summary>
    public enum TextTransform { None, Uppercase }

    /// <summary>
    /// Xamarin.Forms has AspectFill between these two, so Fill is 2 there but 1 here.
    /// </summary>
    public enum Aspect { AspectFit, Fill }

    public enum ScrollBarVisibility { Default, Always, Never }

    public enum ScrollOrientation { Vertical, Horizontal }

    public enum ScrollToPosition { MakeVisible, Start, End }

    public enum SwipeDirection { Right, Left }
}

namespace Xamarin.Forms
{
    public enum StackOrientation { Vertical, Horizontal }
}
