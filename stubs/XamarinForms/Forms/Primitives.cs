// Stand-in for Xamarin.Forms value types (not served here).
namespace Xamarin.Forms
{
    public struct Color { }
    public struct Thickness { }
    public struct GridLength { }
    public struct LayoutOptions { }
    public struct Point { }
    public class Easing { }
    public enum ReturnType { Default, Done, Go, Next, Search, Send }
}

namespace Xamarin.Forms
{
    public enum StackOrientation { Vertical, Horizontal }
}
