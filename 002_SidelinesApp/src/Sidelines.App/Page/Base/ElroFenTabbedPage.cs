using System;
using Sidelines.App.Domain;
using Sidelines.App.Service;
using Xamarin.Forms;

namespace Sidelines.App.Page.Base
{
    /// <summary>
    /// The app super class for all top-level tabbed pages with ElroFen look & feel.
    /// </summary>
    public abstract class ElroFenTabbedPage : TabbedPage
    {
        public App App => AndroidHooks.App;

        protected ElroFenTabbedPage()
        {
            // Mimic the look & feel of ElroFen's main tabbed page
            BarBackgroundColor = Color.Transparent;
            SelectedTabColor = Styling.ColorOrange;
            BackgroundColor = Color.Black;
        }

        /// <summary>
        /// Add the child content page.
        /// </summary>
        /// <param name="child">The child to add</param>
        public void AddTab(ElroFenContentPage child)
        {
            Children.Add(child);
        }

        protected override void OnCurrentPageChanged()
        {
            // Toolkit may be null here. In that case the switch time is simply not recorded, and
            // base handling still runs.
            if (App.Toolkit != null)
            {
                App.Toolkit.LastPageOrTabSwitchTime = DateTime.Now;
            }
            base.OnCurrentPageChanged();
        }
    }
}
