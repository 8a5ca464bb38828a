// Stand-in for Sharpnado.Shadows (not served here): a content view that keeps its content; the shades are kept
// as plain values, no drawing.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Sharpnado.Shades
{
    public class Shadows : ContentView
    {
        public IEnumerable<Shade> Shades { get; set; }
        public int CornerRadius { get; set; }
    }

    public class Shade : BindableObject
    {
        public Color Color { get; set; }
        public double BlurRadius { get; set; }
        public double Opacity { get; set; }
        public Point Offset { get; set; }
    }
}

namespace Sharpnado.Shadows
{
    // The app names this namespace too; the package's types live in Sharpnado.Shades.
    internal static class Namespace
    {
    }
}
