// Stand-in for Xamarin.Forms.Shapes and Xamarin.Forms.Xaml (not served here). The app names these
// namespaces; each holds one type so that the namespace exists.
namespace Xamarin.Forms.Shapes
{
    public abstract class Shape : View { }
}

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Takes no XamlCompilationOptions, unlike Xamarin.Forms.
    /// </summary>
    public sealed class XamlCompilationAttribute : System.Attribute { }
}

namespace Xamarin.Forms.Xaml.Diagnostics
{
    public static class VisualDiagnostics { }
}
