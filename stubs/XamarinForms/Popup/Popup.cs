// Stand-in for Rg.Plugins.Popup (not served here): popup pages kept on a stack that the host shows.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        protected virtual bool OnBackgroundClicked() => true;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class PopupExtensions
    {
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class BackgroundClickedEventArgs : System.EventArgs
    {
    }
}
