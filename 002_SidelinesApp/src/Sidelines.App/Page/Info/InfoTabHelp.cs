/*
 * Builds a fixed help page in its constructor: a centred header, a pub section with Texts.Pub.Info
 * in a framed label, and a link that awaits navigation to the pub page. Back leads to the home
 * overview, so App.Page must already be set.
 */
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using Sidelines.Shared;
using Xamarin.Forms;

namespace Sidelines.App.Page.Info
{
    public class InfoTabHelp : ElroFenContentPage
    {
        public InfoTabHelp()
        {
            Title = "Help";
            BackPage = App.Page.HomeTabOverview;
            TabContainer = App.Page.InfoTabContainer;

            Container.Add(
                BigHeaderLabel("Help").TextHorizCenter(),

                BoxHeader("The Pub", ElroFenLink("comments").FaSolid()),
                Label(Texts.Pub.Info)
                    .ToSmoothFrame().AirBelowSmall(),
                ElroFenLink("Go to the pub", async () => await App.Page.Pub.NavigateTo())
                    .ToSmoothFrame());
        }
    }
}
