// Stand-in host plumbing for Xamarin.Forms (not served here; not Xamarin.Forms API): which page is shown, and a
// signal when that changes, for the program that shows the screen.
using System;

namespace Xamarin.Forms.StandIn
{
    public static class HostScreen
    {
        /// <summary>The top modal page, else the top pushed page, else Application.Current.MainPage (a TabbedPage
        /// shows its CurrentPage). Popup pages are kept by the popup stand-in.</summary>
        public static Page CurrentPage => Application.AppNavigation.Top ?? Application.Current?.MainPage;

        /// <summary>Raised when MainPage, a shown tab or a page stack changes.</summary>
        public static event Action Changed;

        public static void RaiseChanged() => Changed?.Invoke();
    }
}
