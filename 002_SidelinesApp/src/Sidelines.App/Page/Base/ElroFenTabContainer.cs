using Xamarin.Forms;

namespace Sidelines.App.Page.Base
{
    /// <summary>
    /// A tabbed page that navigates to the selected child page once all of its
    /// children have been added.
    /// </summary>
    public class ElroFenTabContainer : ElroFenTabbedPage
    {
        public bool IsFinishedAddingChildren { get; set; }

        /// <summary>
        /// While children are still being added, page changes skip the base handling entirely. That
        /// includes the switch-time stamp and navigation.
        /// </summary>
        protected override async void OnCurrentPageChanged()
        {
            if (!IsFinishedAddingChildren) return;
            base.OnCurrentPageChanged();
            if (CurrentPage is ElroFenContentPage page)
            {
                await page.NavigateTo();
            }
        }
    }
}
