/*
 * Shows a page listing the club's most recent match replays as framed cards, newest first. The
 * constructor lays out a heading, a vertical container and a hidden empty-state label, then wires
 * data events. The first navigation and every change to the historic match list call UpdateView.
 * UpdateView fetches a copy of the replays, builds the cards with BuildStack and swaps them into
 * the container on the main thread. Three cards show by default, ten after "More" is pressed, and
 * OnSmallViewDesired sets the limit back to three. Each card can open a replay through Toolkit or
 * a report through ViewMatchReportAsync.
 */
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.Shared;
using Sidelines.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Page.Match
{
    public class MatchTabHistory : ElroFenContentPage
    {
        /// <summary>
        /// Set at the start of UpdateView, so navigating to the page renders it only if no render
        /// has run yet; later refreshes come from the match-list event.
        /// </summary>
        private bool _hasDoneInitialRender;
        private readonly StackLayout _gridContainer;
        private readonly Label _lblNoMatches;
        private const int SmallNumberOfMatchesToShow = 3;
        private const int BigNumberOfMatchesToShow = 10;
        /// <summary>
        /// Starts at 3, becomes 10 when "More" is pressed, and returns to 3 on OnSmallViewDesired.
        /// </summary>
        private int _numMatchesToShow = SmallNumberOfMatchesToShow;

        public MatchTabHistory() : base(true, true)
        {
            TabContainer = App.Page.MatchTabContainer;
            Title = "HISTORY";
            BackPage = App.Page.HomeTabOverview;

            Container.Add(
                BigHeaderLabel("Match history"),
                _gridContainer = StackVertical,
                _lblNoMatches = Label("You haven't played any matches yet." + Environment.NewLine 
                                +"Swipe left to Find Match to play your first match! :)" + Environment.NewLine + Environment.NewLine +
                                "Hit 'back' on your device to return Home.")
                                .HorizCenter().TextHorizCenter().Hide()
            );

            // The first render waits until the page is navigated to, not until construction.
            OnNavigatedTo += async (sender, args) =>
            {
                if (!_hasDoneInitialRender)
                    await UpdateView();
            };

            Data.OnHistoricMatchListChanged += async (sender, args) => await UpdateView();
            Data.OnClubInfoChanged += (sender, args) => OnClubInfoChanged();
            // Only resets the limit and does not re-render, so the smaller list appears on the
            // next UpdateView.
            Data.OnSmallViewDesired += (sender, args) => _numMatchesToShow = SmallNumberOfMatchesToShow;

        }

        private void OnClubInfoChanged()
        {
            // Re-evaluated on every club info change: while looking for a match, back leads to the
            // find-match tab, otherwise to the home overview.
            BackPage = Toolkit.IsLookingForMatch
                        ? App.Page.MatchTabFindMatch
                        : App.Page.HomeTabOverview;
        }

        private async Task UpdateView()
        {
            // Set before the first await, so a navigation event arriving while this render is
            // still running does not start a second initial render.
            _hasDoneInitialRender = true;
            // The spinner only appears when the user is on this page, so refreshes triggered by
            // data events in the background stay silent; the same flag guards the stop so start
            // and stop stay paired.
            var showSpinner = await IsOnThisPageAsync();
            if (showSpinner)
                await SpinnerStartAsync("Updating view...");
            var replays = await Toolkit.GetReplaysCopyAsync();
            // A null list counts as zero here, which is what shows the empty-state label.
            int numReplays = replays?.Count ?? 0;
            var stack = BuildStack(replays);
            // All changes to the view tree run on the main thread; BuildStack runs before this
            // switch.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                _gridContainer.SetContent(stack);
                _lblNoMatches.ShowWhen(numReplays == 0);
                // The button appears only in small mode with more than three replays. With 5
                // replays, 3 cards plus "More" show; after the click the limit is 10, so all 5
                // show and the button is gone. With 12 replays, 10 show and no button appears.
                if (_numMatchesToShow == SmallNumberOfMatchesToShow && numReplays > SmallNumberOfMatchesToShow)
                    _gridContainer.Add(Button("More", async () =>
                    {
                        _numMatchesToShow = BigNumberOfMatchesToShow;
                        // Re-renders the whole list with the larger limit rather than appending
                        // cards.
                        await UpdateView();
                    }).AirAboveSmall());
            });
            if (showSpinner)
                await SpinnerStopAsync();
        }

        private StackLayout BuildStack(System.Collections.Generic.List<MatchReplay> replays)
        {
            var toRetVal = StackVertical;

            var colorWhiteOrWhite = Styling.ColorWhite;
            var colorWhiteOrGray = Styling.ColorLighterGray;
            // Caps the count at the list size. For example, 2 replays with a limit of 3 gives 2.
            var numToShow = Math.Min(replays.Count, _numMatchesToShow);
            // Sorts by played time in server ticks, newest first, before taking the limit, so the
            // most recent matches are the ones kept.
            foreach (var replay in replays.OrderByDescending(m => m.MatchResultVm.PlayedTimeUtcTicks).Take(numToShow).ToList())
            {
                var match = replay.MatchResultVm;
                var isDraw = match.HomeScore == match.AwayScore;
                // Win is judged from this club's side through IsPlayingAtHome. For example,
                // playing away at 1-2 counts as a win.
                var isWin = match.IsPlayingAtHome ? match.HomeScore > match.AwayScore : match.AwayScore > match.HomeScore;
                var colorWinningLoserOr = isWin
                    ? Styling.ColorGreen
                    : isDraw
                        ? Styling.ColorWhite
                        : Styling.ColorRed;
                var icon = isWin ? "thumbs-up" : isDraw ? "handshake" : "ambulance";
                // These two colours follow the scoreline, not this club's side: colorWinnerOr
                // colours the home score and colorLoserOr the away score. At 2-1 the home score is
                // green and the away score red, whichever side the club played.
                var colorWinnerOr = match.HomeScore > match.AwayScore ? Styling.ColorGreen : match.HomeScore < match.AwayScore ? Styling.ColorRed : Styling.ColorWhite;
                var colorLoserOr = match.HomeScore > match.AwayScore ? Styling.ColorRed : match.HomeScore < match.AwayScore ? Styling.ColorGreen : Styling.ColorWhite;
                // Server ticks are converted to local time before formatting the date header.
                var header = VeryLightGrayLabel(Toolkit.ServerUtcTicksToLocalTime(match.PlayedTimeUtcTicks).ShortDateTime()).UpperSmall().HorizCenter().VertiCenter();
                // Three columns: home team, score (auto width) and away team.
                var grid = Grid(GridLength.Star, GridLength.Auto, GridLength.Star);
                grid.AddRow();
                grid.AddToAllCells(header);
                // The result icon shares the header row, anchored to the top right at reduced
                // opacity and coloured by outcome.
                grid.Add(grid.CurrRowIdx, 0, Label(icon).FontSize(16).FaSolid().Opacity(0.6).Color(colorWinningLoserOr).HorizEnd().VertiStart().AirAboveSmall().AirRightSmall(),
                    grid.ColumnDefinitions.Count, 2);

                // decorate title if friendly or tournament or weekly
                if (match.IsFriendly)
                    grid.Add(grid.CurrRowIdx, 0, Label("hand-peace").FaSolid().FontSize(16).Color(Styling.ColorGreen).Opacity(0.6).HorizStart().VertiStart().AirAboveSmall().AirLeftSmall(), grid.ColumnDefinitions.Count, 2);
                else if (match.IsTournamentMatch)
                    grid.Add(grid.CurrRowIdx, 0, Label("trophy").FaSolid().FontSize(16).Color(Color.Goldenrod).Opacity(0.6).HorizStart().VertiStart().AirAboveSmall().AirLeftSmall(), grid.ColumnDefinitions.Count, 2);
                else if (match.IsWeekly)
                    grid.Add(grid.CurrRowIdx, 0, Label("robot").FaSolid().FontSize(16).Color(Styling.ColorWhite).Opacity(0.6).HorizStart().VertiStart().AirAboveSmall().AirLeftSmall(), grid.ColumnDefinitions.Count, 2);
                else 
                    grid.Add(grid.CurrRowIdx, 0, Label("\uF022").FaSolid().FontSize(16).Color(Styling.ColorWhite).Opacity(0.6).HorizStart().VertiStart().AirAboveSmall().AirLeftSmall(), grid.ColumnDefinitions.Count, 2); // F022 is "list" icon
                
                // The stadium row is added only when a stadium name exists.
                if (!string.IsNullOrEmpty(match.StadiumMatchData?.StadiumName))
                    grid.AddRow().AddToAllCells(Label(match.StadiumMatchData.StadiumName).HorizCenter().AirBelow());

                // `== true` treats a null event list as having no replay, so the link is skipped.
                if (replay.MatchResultVm.MatchEvents?.HasItems() == true)
                {
                    var replayRow = StackHorizontal.Add(
                        Label("history").Smaller().FaSolid().VertiCenter().AirRightSmall().MarginTop(2),
                        ElroFenLink("Replay", async () =>
                        {
                            // Replays are refused while the club is queued for or entering a
                            // match.
                            if (Toolkit.IsLookingForMatch || Toolkit.IsEnteringMatch)
                            {
                                await Popup("In match queue", "To view a replay, you must first leave the match queue");
                                return;
                            }
                            // Resets the stored event index to 0 before the match is shown.
                            Pref.LastMatchEvtIdxSeen = 0;
                            await Toolkit.ShowMatchAsync(replay.MatchResultVm, true, false);
                        }).UpperSmall());
                    // The report link is added next to the replay link only when player
                    // performance data exists.
                    if (replay.MatchResultVm.PlayerPerformanceVm.HasItems())
                        replayRow.Add(Placeholder.AirRightMedium(), Label("clipboard").FaRegular().VertiCenter().AirRightSmall().MarginTop(1), ElroFenLink("Report", async () => await ViewMatchReportAsync(match)).UpperSmall());
                    grid.AddRow().AddToAllCells(replayRow.HorizCenter().VertiCenter());
                }

                // A 30-unit spacer separates the links from the scoreline.
                grid.AddAirRow(30);
                grid.AddRow();
                // The three Add calls below fill the new row's cells left to right: home team,
                // score, away team.
                grid.Add(Label(match.HomeTeam).Orange().HorizCenter().VertiCenter());
                grid.Add(LabelFromSpans(Span(match.HomeScore.NiceNumber()).Color(colorWinnerOr).FontSize(17), Span(" - ").FontSize(17), Span(match.AwayScore.NiceNumber()).Color(colorLoserOr).FontSize(17)).HorizCenter().VertiCenter());
                grid.Add(Label(match.AwayTeam).Cream().HorizCenter().VertiCenter());
                // The half-time score sits on its own row under the scoreline.
                grid.AddRow().AddToAllCells(VeryLightGrayLabel($"HT {match.HomeHalfTimeScore}-{match.AwayHalfTimeScore}").Smaller().Smaller().Smaller().FullHorizCenter());

                // decorate with finance
                if (!match.IsFriendly && match.Finance != null)
                {
                    // The finance block is skipped for friendlies and when no finance data exists.
                    grid.AddAirRow(20);
                    // Each row has a label in each outer column and both values in the middle. The
                    // left value belongs to the left label and the right value to the right label,
                    // for example Tickets and Wages in the first row.
                    var financeGrid = Grid(GridLength.Star, GridLength.Star, GridLength.Star).SomeRowSpacing();

                    financeGrid.AddRow();
                    financeGrid.Add(Label("Tickets").HorizCenter());
                    financeGrid.Add(StackHorizontal.Add(
                        Label(match.Finance.Tickets.ShortNum()).HorizStart().Color(match.Finance.Tickets == 0 ? colorWhiteOrGray : colorWhiteOrWhite),
                        Label(match.Finance.Wages.ShortNum()).TextHorizEnd().HorizEndExp().Color(match.Finance.Wages == 0 ? colorWhiteOrGray : colorWhiteOrWhite)));
                    financeGrid.Add(Label("Wages").HorizCenter());

                    financeGrid.AddRow();
                    financeGrid.Add(Label("Sponsor").HorizCenter());
                    financeGrid.Add(StackHorizontal.Add(
                        Label(match.Finance.Sponsor.ShortNum()).HorizStart().Color(match.Finance.Sponsor == 0 ? colorWhiteOrGray : colorWhiteOrWhite),
                        Label(match.Finance.Beer.ShortNum()).Color(match.Finance.Beer == 0 ? colorWhiteOrGray : colorWhiteOrWhite).TextHorizEnd().HorizEndExp()));
                    // A null text from SharedConsts becomes an empty label, so the cell is still
                    // filled.
                    financeGrid.Add(Label(SharedConsts.BeerOrChristmasAle() ?? "").HorizCenter());

                    financeGrid.AddRow();
                    financeGrid.Add(Label("Pub").HorizCenter());
                    financeGrid.Add(StackHorizontal.Add(
                        Label(match.Finance.Pub.ShortNum()).HorizStart().Color(match.Finance.Pub == 0 ? colorWhiteOrGray : colorWhiteOrWhite),
                        Label(match.Finance.Profit.ShortNum()).Color(match.Finance.Profit < 0 ? Styling.ColorRed : Styling.ColorGreen).TextHorizEnd().HorizEndExp()));
                    financeGrid.Add(Label("Sum").HorizCenter());

                    grid.AddRowWithSingleView(financeGrid);
                }

                // decorated with match summary
                if (!match.IsFriendly)
                {
                    // The ticket-price sentence is used only for non-tournament matches with a
                    // positive ticket price. Otherwise a plain attendance line is shown, whose
                    // number part is empty when stadium data is null.
                    var matchStatisticsLabel = !match.IsTournamentMatch && match.StadiumMatchData?.TicketPrice > 0
                        ? LabelFromSpans(
                            Span(match.StadiumMatchData.Attendance.NiceNumber() + " fans each paid "),
                            Span("\u00A0money-bill-alt\u00A0").Green().FaRegular().Smaller(),
                            Span(match.StadiumMatchData.TicketPrice.ShortNum()).Green(),
                            Span(" to attend")
                        )
                        : Label(match.StadiumMatchData?.Attendance.NiceNumber() + " " +
                                  "fan".Plur(match.StadiumMatchData?.Attendance ?? 0) + " attended");


                    grid.AddRow()
                        .AddToAllCells(matchStatisticsLabel.FullHorizCenter().AirAboveHuge());
                    // New fans are taken from this club's side of the match.
                    var numNewFans = match.IsPlayingAtHome ? match.HomeNumNewFans : match.AwayNumNewFans;
                    // The fan-club change row is hidden when the change is zero and coloured green
                    // or red by its sign.
                    if (numNewFans != 0)
                    {
                        var labelFcDelta = LabelFromSpans(
                            Span(DmClubInfo.TeamName + " fan club: "),
                            Span(numNewFans.NiceWithPlusOrMinus()).Color(numNewFans > 0 ? Styling.ColorGreen : Styling.ColorRed));
                        grid.AddRow()
                            .AddToAllCells(labelFcDelta.FullHorizCenter());
                    }
                }
                // Each card is wrapped in a frame with spacing below before it is added to the
                // list.
                toRetVal.Add(grid.ToSmoothFrame().AirBelowMedium());
            }

            return toRetVal;
        }

        /// <summary>
        /// Called from a card's Report link. It waits for the report page to exist, hands it the
        /// match data, then navigates there.
        /// </summary>
        public async Task ViewMatchReportAsync(MatchResultVm match)
        {
            await SpinnerStartAsync("Compiling match report...");
            // If the wait returns false, no navigation happens and the method goes straight to
            // stopping the spinner.
            if (await Toolkit.WaitFor(() => App.Page.MatchTabReport != null, "View match report needs match tab report built"))
            {
                // Missing skill increases are replaced with an empty result object before being
                // passed on.
                await App.Page.MatchTabReport.ShowMatchReportAsync(match.SkillIncreases ?? new SkillIncreaseResultVm(), match.PlayerPerformanceVm, match);
                await Task.Delay(50); // do this so build can start running STRAIGHT away above
                await App.Page.MatchTabReport.NavigateTo(showSpinner: true);
            }
            // Runs on both paths, so the spinner started above is always stopped.
            await SpinnerStopAsync();
        }
    }
}
