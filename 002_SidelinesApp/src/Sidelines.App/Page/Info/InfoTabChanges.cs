/*
 * Builds the changelog tab. It sets the title, the back target and the shared info tab container,
 * then fills the page with a centered header and the recent-changes stack from ChangelogService.
 */
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using Xamarin.Forms;

namespace Sidelines.App.Page.Info
{
    public class InfoTabChanges : ElroFenContentPage
    {
        public InfoTabChanges()
            : base(true, true)
        {
            Title = "Changes";
            BackPage = App.Page.HomeTabOverview;
            TabContainer = App.Page.InfoTabContainer;

            // Four full versions, with minor entries and version numbers, give a fuller list than
            // the single-version, major-only summary on InfoTabInfo, which links here.
            Container.Add(
                BigHeaderLabel("Changelog").TextHorizCenter(),
                new ChangelogService().CreateStackWithRecentChanges(
                    true,
                    true,
                    numFullVersions: 4,
                    includeVersionNumber: true,
                    majorOnly: false));
        }
    }
}
