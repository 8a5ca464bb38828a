/*
 * Builds and shows a popup of a player's recent match ratings, with one row per match holding a
 * colored bar, the local match time and the opponent. The nested local function assembles the
 * header, the average and a three-column grid, and the outer method awaits it before passing the
 * result to Popup. When the action menu flag is set, replays are loaded and matched by id so that
 * rows can get a clipboard link that closes all popups and opens that match's report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Page.Match;
using Xamarin.Forms;

namespace Sidelines.App.Builder
{
    public partial class PlayerViewBuilder : ElroFenContentPage
    {
        /// <summary>
        /// The four lists are read by the same index, so matchIds, matchTimeUtcTicksList and
        /// myOpponentNames need at least as many entries as the rows drawn from myRatings.
        /// </summary>
        async void ShowPerformanceListPopup(ViewModels.PlayerVm player, double myAvg, List<byte> myRatings, List<Guid> matchIds,
            List<long> matchTimeUtcTicksList, List<string> myOpponentNames, bool showActionMenuForMyPlayer)
        {
            async Task<StackLayout> performanceList()
            {
                var stack = StackVertical
                    .Add(
                        BigHeaderGridWithMoreInfo(
                            "Historic performance",
                            App.Page.SquadTabRoster.BuildPlayerPerformanceInfo),

                        SubBigHeaderLabel(player.FullName),

                        SexyNumberGrid(myAvg.NiceNumber(1), Label("Average"))
                            .AirAboveMedium());

                // Without the flag this stays empty, so every row gets the invisible link.
                var replays = new List<MatchReplay>();
                if (showActionMenuForMyPlayer)
                    replays = await Toolkit.GetReplaysCopyAsync();

                // Auto sizes the bar and date columns, and Star lets the opponent column take the
                // remaining width.
                var grid = Grid(GridLength.Auto, GridLength.Auto, GridLength.Star)
                    .SomeRowSpacing()
                    .AirAboveHuge();
                grid
                    .AddRow()
                    .Add(
                        OrangeLabel(Toolkit.IsWideScreen ? "Performance" : "Perform.")
                            .UpperSmall()
                            .AirRightBig())
                    .Add(
                        OrangeLabel("Date & time")
                            .UpperSmall()
                            .AirRightBig())
                    .Add(
                        OrangeLabel("Opponent")
                            .TailTruncate()
                            .UpperSmall()
                    );

                // This is the full bar width, 22% of the screen, and it is passed to Bar along
                // with each scaled width.
                var barWidth = Toolkit.WidthAsPercent(22);

                // Rows are capped by AtMost(15), even when more ratings are given.
                for (var i = 0; i < myRatings.Count.AtMost(15); i++)
                {
                    var iCopy = i;
                    // Excluding Guid.Empty stops a replay without an id from matching an empty
                    // entry in matchIds.
                    var replay = replays.FirstOrDefault(r => r.MatchId != Guid.Empty && r.MatchId == matchIds[iCopy]);
                    // An invisible link is still added when there is no report, which keeps the
                    // opponent names aligned across rows.
                    var replayLink = replay?.MatchResultVm == null
                        ? ElroFenLink("clipboard", null, true)
                            .FaRegular()
                            .Invisible()
                        : ElroFenLink("clipboard", async () =>
                            {
                                // Close popup that we are currently showing, before opening the replay. Otherwise we get some weird looking behavior,
                                // as we keep the player overlaid on the report for some reason.
                                await Toolkit.CloseAllPopupsAsync();
                                // Now view the report
                                await App.Page.MatchTabHistory.ViewMatchReportAsync(replay.MatchResultVm);
                            }, true)
                            .FaRegular();

                    var rating = myRatings[i];
                    // The rating is scaled as a fraction of ten with a floor of 0.2. A rating of 7
                    // gives 0.7 of barWidth, while ratings 0 to 2 all give 0.2, so a bar stays
                    // visible.
                    var innerBarWidth = ((rating * 1.0 / 10.0)).AtLeast(0.2);
                    var myBarWidth = barWidth * innerBarWidth;
                    var barColor = MatchTabReport.GetMatchPerformanceColor(rating);
                    grid
                        .AddRow()
                        .Add(
                            Bar(myBarWidth, rating.ToString(), barColor, barWidth)
                                .AirRightBig())
                        .Add(
                            Label(Toolkit.ServerUtcTicksToLocalTime(matchTimeUtcTicksList[i]).ShortDateTime()).VertiCenter().AirRightBig())
                        .Add(
                            StackHorizontal
                                .Add(replayLink.AirRight(), Label(myOpponentNames[i]).TailTruncate())
                                .VertiCenter()
                        );
                }

                stack.Add(grid);
                return stack.ToPopup();
            }

            // The content, including the replay lookup, is finished before the popup opens.
            await Popup(await performanceList());
        }
    }
}
