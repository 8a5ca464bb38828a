using System;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using Xamarin.Forms;

namespace Sidelines.App.Page.Base
{
    /// <summary>
    /// The app's base class, derived from PopupPage, for all popups.
    /// </summary>
    public class ElroFenPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public App App => AndroidHooks.App;

        public ElroFenPopupPage(StackLayout content, bool addBorders = true)
        {
            // Every popup calls this constructor. It places the provided StackLayout
            // inside a rounded, shadowed frame with optional borders.

            BackgroundColor = Color.FromHex("#d1000000");

            // The StackLayout is inflated into a smoothed Frame <see cref="Extensions.FluentExt.ToSmoothFrame"/>
            var stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0,
                Children =
                {
                    new ScrollView
                    {
                        // The ScrollView lets content taller than the screen scroll inside the
                        // frame, with its bar hidden.
                        Content = content.ToSmoothFrame(addTopAndBottomBorders: addBorders),
                        VerticalScrollBarVisibility = ScrollBarVisibility.Never
                    }
                }
            };

            Content = stackLayout;
            IsAnimationEnabled = false;
        }

        /// <summary>
        /// Until DontClosePopupsBefore, this returns false so a background tap leaves the popup
        /// open. After that, base decides whether to close.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            // It is explicitly required by <see cref="Domain.DomainToolkit.MakePopupsCloseable"/>
            // not to close popups on background clicked.
            return DateTime.Now >= App.Toolkit.DontClosePopupsBefore && base.OnBackgroundClicked();
        }

        /// <summary>
        /// Until DontClosePopupsBefore, this returns true, which consumes the back press without
        /// calling base. After that, base handles the press as usual.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // It is explicitly required by <see cref="Domain.DomainToolkit.MakePopupsCloseable"/>
            // not to close popups on the Android back button press.
            return DateTime.Now < App.Toolkit.DontClosePopupsBefore || base.OnBackButtonPressed();
        }
    }
}
