// Stand-in for Sharpnado.Shadows (not served here): a content view that keeps its content; no drawing.
using Xamarin.Forms;

namespace Sharpnado.Shades
{
    public class Shadows : ContentView
    {
    }

    public class Shade : BindableObject
    {
    }
}

namespace Sharpnado.Shadows
{
    // The app names this namespace too; the package's types live in Sharpnado.Shades.
    internal static class Namespace
    {
    }
}
