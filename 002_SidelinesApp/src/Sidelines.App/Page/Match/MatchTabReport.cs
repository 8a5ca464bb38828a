/*
 * Builds the match report tab, which shows a placeholder until a report is ready and then replaces
 * it with a score header, a replay link and a per-player grid. On construction it loads replays in
 * the background and picks the newest one that has both skill-increase and performance data.
 * ShowMatchReportAsync can also be called directly with a chosen match. The views are built inside
 * Task.Run, and the grid waits for the roster's player list. The finished stack is swapped into
 * _mainContent on the main thread. The page's back target follows match-queue state through the
 * club-info change event.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Sidelines.App.Domain.Styling;

namespace Sidelines.App.Page.Match
{
    /// <summary>
    /// Tab page that shows one match report at a time; each call to ShowMatchReportAsync replaces
    /// the previous report.
    /// </summary>
    public class MatchTabReport : ElroFenContentPage
    {
        /// <summary>
        /// The only child added to Container; it starts as the "No reports" placeholder, and each
        /// report replaces its content through SetContent instead of being appended.
        /// </summary>
        private readonly StackLayout _mainContent;

        /// <summary>
        /// Makes sure the how-to-get-home hint is shown at most once per page instance.
        /// </summary>
        private bool _hasNotifiedHowToGetHome;
        /// <summary>
        /// Guards ShowMostRecentReportAsync so the automatic initial load runs only once.
        /// </summary>
        private bool _hasInitialized;

        public MatchTabReport() : base(true, true)
        {
            TabContainer = App.Page.MatchTabContainer;
            BackPage = App.Page.HomeTabOverview;
            Title = "REPORT";

            _mainContent = StackVertical.Add(
                BigHeaderLabel("No reports"),
                Label("You have no match reports available.").HorizCenter().TextHorizCenter(),
                Air,
                Label("Playing a match will add its report to this page!").HorizCenter().TextHorizCenter()
            );

            Container.Add(_mainContent);

            // Fire-and-forget: the method is async void, so the constructor returns at once and
            // the placeholder stays visible until the report arrives; the caller cannot observe
            // exceptions thrown inside it.
            ShowMostRecentReportAsync();

            // Every club-info change recomputes the back target, so it tracks whether the club is
            // queued for a match.
            Data.OnClubInfoChanged += (sender, args) => OnClubInfoChanged();

            OnNavigatedTo += (sender, args) =>
            {
                if (_hasNotifiedHowToGetHome) return;
                // Fires only when exactly one game has been played, i.e. right after the first
                // match; a null ClubInfo makes the comparison false, so no hint is shown.
                if (ClubInfo?.NumGamesPlayed == 1)
                {
                    _hasNotifiedHowToGetHome = true;
                    Notify("Hit 'back' on your device to return Home, or swipe to Find Match to play another match!", 5,
                        includeDismissLink: true);
                }
            };
        }

        private void OnClubInfoChanged()
        {
            // While looking for a match, back points to this page itself; otherwise it returns to
            // the home overview.
            BackPage = !Toolkit.IsLookingForMatch
                ? App.Page.HomeTabOverview
                : App.Page.MatchTabReport;
        }

        /// <summary>
        /// Sorts replays newest first by PlayedTimeUtcTicks and takes the first one whose
        /// skill-increase list and performance list both have items. For example, with ticks 300,
        /// 200 and 100, if 300 has no skill increases, the replay at 200 is shown.
        /// </summary>
        private async void ShowMostRecentReportAsync()
        {
            if (_hasInitialized) return;
            _hasInitialized = true;

            var replays = await Toolkit.GetReplaysCopyAsync();
            var mostRecentReport = replays.OrderByDescending(m => m.MatchResultVm.PlayedTimeUtcTicks)
                .FirstOrDefault(r =>
                    r.MatchResultVm.SkillIncreases?.SkillIncreaseInfoForPlayerList?.Any() == true &&
                    r.MatchResultVm?.PlayerPerformanceVm?.Any() == true);
            if (mostRecentReport != null)
            {
                await ShowMatchReportAsync(mostRecentReport.MatchResultVm.SkillIncreases,
                    mostRecentReport.MatchResultVm.PlayerPerformanceVm,
                    mostRecentReport.MatchResultVm);
            }
        }

        /// <summary>
        /// Leaves the current content untouched when the performance list has no items, so an
        /// earlier report or the placeholder stays on screen.
        /// </summary>
        public async Task ShowMatchReportAsync(SkillIncreaseResultVm skillIncreasesResult,
            List<PlayerPerformanceVm> playerPerformanceData, MatchResultVm match)
        {
            if (playerPerformanceData.NoItems())
            {
                return;
            }

            // This default is overwritten inside Task.Run, which is awaited before content is read
            // below.
            var content = StackVertical;

            // Preparing the complex data in the background, of course
            await Task.Run(async () =>
            {
                var summaryGrid = await BuildSummaryMainGrid(skillIncreasesResult, playerPerformanceData);

                // The winner's score is green and the loser's red; for example, at 3-1 home is
                // green and away is red, and on a draw both are white.
                var homeScoreColor = match.HomeScore > match.AwayScore ? ColorGreen :
                    match.HomeScore < match.AwayScore ? ColorRed : ColorWhite;
                var awayScoreColor = match.HomeScore > match.AwayScore ? ColorRed :
                    match.HomeScore < match.AwayScore ? ColorGreen : ColorWhite;

                // Shows the blue notice if any player got a talent increase from inspiration;
                // otherwise it puts a Placeholder in the same slot.
                var inspiredView = playerPerformanceData?.Any(p => p.GotTalentIncreaseFromInspiration) == true
                    ? InfoLabelCentered("Someone got Inspired!", ColorBlue, "info-circle", ColorBlue)
                        .AirBelowMedium() as View
                    : Placeholder;

                // The non-breaking spaces keep each score attached to its team name, so the line
                // cannot wrap between them.
                var scoreLabel = LabelFromSpans(new Span[]
                {
                    HeaderSpan(match.HomeTeam).Orange(),
                    HeaderSpan($"\u00A0 {match.HomeScore}").Color(homeScoreColor),
                    HeaderSpan(" - "),
                    HeaderSpan($"{match.AwayScore} \u00A0").Color(awayScoreColor),
                    HeaderSpan(match.AwayTeam).Cream()
                });

                content = StackVertical.Add(BigHeaderGridWithMoreInfo("Match report", BuildMoreInfoStack),
                    scoreLabel.HorizCenter(),
                    VeryLightGrayLabel(Toolkit.ServerUtcTicksToLocalTime(match.PlayedTimeUtcTicks).ShortDateTime() ?? "")
                        .HorizCenter().AirAboveSmall(),
                    StackHorizontal
                        .HorizCenter()
                        .AirAboveSmall()
                        .AirBelowHuge()
                        .Add(
                            Label("history").FaSolid().Smaller()
                                .VertiCenter()
                                .AirRightSmall()
                                .MarginTop(2),
                            ElroFenLink("Replay", async () =>
                                {
                                    // Replays are blocked while queued for or entering a match;
                                    // the user is told to leave the queue first.
                                    if (Toolkit.IsLookingForMatch || Toolkit.IsEnteringMatch)
                                    {
                                        await Popup("In match queue",
                                            "To view a replay, you must first leave the match queue");
                                        return;
                                    }

                                    // Looks the replay up by MatchId when the link is tapped, so a
                                    // replay that has since disappeared gives the error popup
                                    // instead of playing.
                                    var replays = await Toolkit.GetReplaysCopyAsync();
                                    var replay = replays.FirstOrDefault(r => r.MatchId == match.MatchId);
                                    if (replay == null)
                                    {
                                        await PopupError("The replay video cassette must've been lost :/");
                                        return;
                                    }

                                    // Resets the stored last-seen event index to 0 before
                                    // ShowMatchAsync is called.
                                    Pref.LastMatchEvtIdxSeen = 0;
                                    await Toolkit.ShowMatchAsync(replay.MatchResultVm, true, false);
                                })
                                .UpperSmall()
                        ),
                    inspiredView,
                    summaryGrid
                );
            });

            // The built views are attached on the main thread; SetContent replaces the placeholder
            // or any earlier report.
            await MainThread.InvokeOnMainThreadAsync(() =>
                _mainContent.SetContent(content));
        }

        /// <summary>
        /// Builds a four-column grid: roster number, name with badges (Star width), minutes played,
        /// and bars. Each player gets two rows: the energy bar on the upper row and skill-ups plus
        /// the performance bar on the lower row, with a spacer between players. If roster data or
        /// the player list is not ready in time, only the header row is returned.
        /// </summary>
        private async Task<ElroFenGrid> BuildSummaryMainGrid(SkillIncreaseResultVm skillIncreasesResult,
            List<PlayerPerformanceVm> playerPerformanceData)
        {
            var increases = skillIncreasesResult.SkillIncreaseInfoForPlayerList ??
                            new List<SkillIncreaseInfoForPlayerVm>();

            var barHeight = 18;
            var cornerRadius = 2;
            // A bar of this length stands for full scale, which is energy 100 or performance 10.
            var fullWidth = Toolkit.WidthAsPercent(30);

            var grid = Grid(GridLength.Auto, GridLength.Star, GridLength.Auto, GridLength.Auto);
            grid.AddRow();
            // A transparent black box spanning every column serves as the row background; it is
            // added before the row's cells.
            var box = Box(ColorTransparentBlack);
            grid.Children.Add(box, grid.CurrColIdx, grid.CurrRowIdx);
            Xamarin.Forms.Grid.SetColumnSpan(box, grid.ColumnDefinitions.Count);
            // The "Player" header spans two columns so it sits over both the number circle and the
            // name.
            grid.Add(OrangeLabel("Player").UpperSmall().AirLeftSmall().AirRight().AirAboveSmall().AirBelow(), 2)
                .Add(OrangeLabel("Played").UpperSmall().AirLeft().AirRight().AirAboveSmall().AirBelow())
                .Add(OrangeLabel(Toolkit.IsWideScreen ? "Energy and performance" : "Energy & perf")
                    .UpperSmall().AirLeft().AirAboveSmall().AirBelow().TailTruncate());

            var isFirstDataRow = true;

            var playerListCopy = new List<PlayerVm>();
            // Polls every 500 ms for up to 10 seconds until the roster has line-up data, then for
            // up to 6 seconds until BuildPlayerListCopyAsync returns a non-empty list.
            if (await Toolkit.WaitFor(() => App.Page?.SquadTabRoster?.DmPlayers?.HasReceivedLineUpData == true,
                "Match report needs Roster.DmPlayers", delayBetweenTriesMs: 500, maxWaitTimeSec: 10))
            {
                var hasPlayerList =
                    await Toolkit.WaitFor(async () =>
                        {
                            playerListCopy = await BuildPlayerListCopyAsync();
                            return playerListCopy.HasItems();
                        },
                        "Match report needs Roster.DmPlayers", delayBetweenTriesMs: 500, maxWaitTimeSec: 6, true);

                if (hasPlayerList)
                {
                    // Null entries are skipped, and roster number 0 sorts as 99, so it goes last;
                    // for example, numbers 5, 0 and 2 appear in the order 2, 5, 0.
                    foreach (var perf in playerPerformanceData
                        .Where(x => x != null)
                        .OrderBy(p => p.PostMatchRosterNumber != 0 ? p.PostMatchRosterNumber : 99))
                    {
                        PlayerVm player = playerListCopy.FirstOrDefault(p => p.Guid == perf.PlayerGuid);
                        // Performance entries whose player is not in the roster copy get no rows.
                        if (player == null) continue;

                        // The factor 1.0 forces floating division; for example, performance 7 with
                        // fullWidth 300 gives 0.7 × 300 = 210.
                        var fullWidthPerf = perf.RawPerformance * 1.0 / 10 * fullWidth;

                        var link = ElroFenLink(Toolkit.IsWideScreen ? player.FullName : player.ShortenedName,
                                async () =>
                                {
                                    var playerRingView =
                                        await PlayerViewBuilder.BuildAsync(player);
                                    await Popup(playerRingView);
                                })
                            .TailTruncate();
                        var layout =
                            StackHorizontal.Add(link);

                        // Badges after the name: a small square for a yellow card, "i" plus games
                        // injured, and "b" plus games banned (for example "i3", "b2").
                        if (perf.NumYellowCardsThisMatch > 0)
                            layout.Add(Label("square-full").FaSolid().Smaller().Smaller().Smaller().LinkColor().ScaleX(.8).VertiCenter()
                                .AirLeft());

                        if (perf.PostMatchNumGamesInjured > 0)
                            layout.Add(RedLabel($"i{perf.PostMatchNumGamesInjured}").VertiCenter().AirLeft());
                        if (perf.PostMatchNumGamesBanned > 0)
                            layout.Add(RedLabel($"b{perf.PostMatchNumGamesBanned}").VertiCenter().AirLeft());

                        var energy = perf.PostMatchEnergy;
                        if (energy < 1) energy = 100; // happens if playerperf had no injuries or suspensions :/

                        // Falls back to green when the roster page or its players view is not
                        // available.
                        var energyColor = App.Page?.SquadTabRoster?.DmPlayers?.GetEnergyOrVitalityColor(energy) ??
                                          ColorGreen;
                        // For example, energy 60 with fullWidth 300 gives a bar of 180.
                        var fullWidthEnergy = (energy * 1.0) / 100 * fullWidth;

                        // A 10-unit spacer row separates players, but none is added above the
                        // first.
                        if (!isFirstDataRow)
                        {
                            grid.AddAirRow(10);
                        }

                        isFirstDataRow = false;

                        grid.AddRow();
                        var box2 = Box(ColorTransparentBlack);
                        grid.Children.Add(box2, grid.CurrColIdx, grid.CurrRowIdx);
                        Xamarin.Forms.Grid.SetColumnSpan(box2, grid.ColumnDefinitions.Count);

                        grid.Add(CircleWithText(perf.PostMatchRosterNumber.Width(2), 15).AirLeftTiny())
                            .Add(layout.AirRight().AirLeftSmall())
                            .Add(Label(perf.FieldTimeMinutes + "m").VertiCenter().HorizCenter().AirLeft().AirRight());

                        // The box which is the max perf bar length
                        grid.Add(Box(ColorDarkGray, fullWidth, barHeight, cornerRadius)
                            .HorizStart().VertiCenter().AirLeft());
                        // The energy width bar
                        grid.AddToPrevCell(Box(energyColor, fullWidthEnergy, barHeight, cornerRadius)
                            .HorizStart().VertiCenter().AirLeft());

                        // Energy values below 25 get no number label on the bar.
                        if (energy >= 25)
                            grid.AddToPrevCell(BlackLabel(energy.ToString())
                                .AirLeft()
                                .ExtraAir(left: 2)
                                .VertiCenter());

                        // Maps GotSkillUpInPosition 1–4 to GK/DEF/MID/ATT; any other value gives
                        // null, meaning no position skill-up.
                        string skillUpGoalkErLabel = perf.GotSkillUpInPosition == 1 ? "GK" :
                            perf.GotSkillUpInPosition == 2 ? "DEF" :
                            perf.GotSkillUpInPosition == 3 ? "MID" :
                            perf.GotSkillUpInPosition == 4 ? "ATT" : null;

                        grid.AddRow();
                        var box3 = Box(ColorTransparentBlack);
                        grid.Children.Add(box3, grid.CurrColIdx, grid.CurrRowIdx);
                        Xamarin.Forms.Grid.SetColumnSpan(box3, grid.ColumnDefinitions.Count);
                        grid.Add(UpArrow().AirLeftTiny().HorizCenter().AirBelowSmall());

                        // Matches this player's skill-increase entry by a valid Guid; if none
                        // matches, an empty instance is used.
                        var playerIncreases = increases.FirstOrDefault(i => i != null && i.PlayerGuid.IsValid() &&
                                                                            i.PlayerGuid == player.Guid) ??
                                              new SkillIncreaseInfoForPlayerVm();

                        var hasInspiredIncrease = perf.GotTalentIncreaseFromInspiration;

                        // The placeholder text is used only when there is no position skill-up, no
                        // inspiration and no listed increase.
                        if (skillUpGoalkErLabel == null && !hasInspiredIncrease && playerIncreases.Increases.NoItems())
                        {
                            grid.Add(VeryLightGrayLabel("No match skill-ups")
                                .AirLeftSmall()
                                .AirBelowSmall(), 2);
                        }
                        else
                        {
                            var skillSpans = new List<Span>();

                            if (hasInspiredIncrease)
                                skillSpans.Add(Span("TALENT").Blue());

                            if (skillUpGoalkErLabel != null)
                            {
                                // Two non-breaking spaces go between spans, never before the first
                                // one.
                                if (skillSpans.Any()) skillSpans.Add(Span("\u00A0\u00A0"));
                                skillSpans.Add(Span(skillUpGoalkErLabel).Orange());
                            }

                            // Take runs before OrderBy, so the first N increases in list order are
                            // chosen and only then sorted by SkillId.
                            var numExtraIncreases = skillUpGoalkErLabel == null ? 5 : 4; // just enough to see the capital letters of the skills
                            foreach (var sk in playerIncreases.Increases.OrEmpty()
                                .Take(numExtraIncreases).OrderBy(x => x.SkillId))
                            {
                                if (skillSpans.Any()) skillSpans.Add(Span("\u00A0\u00A0"));
                                var skillName = PlayerViewBuilder.GetSkillName(sk.SkillId);
                                // Each skill appears as the upper-cased first three letters of its
                                // name.
                                skillSpans.Add(Span(skillName.SubstrSafe(0, 3).ToUpper()).Cream());
                            }

                            // A "+" marks hidden increases; for example, six increases with a
                            // position label show four skills and then "+".
                            if (playerIncreases.Increases?.Count > numExtraIncreases) skillSpans.Add(Span("\u00A0\u00A0+").Cream());

                            grid.Add(LabelFromSpans(skillSpans.ToArray())
                                .TailTruncate().AirBelowSmall().AirLeftSmall(), 2);
                        }

                        // The lower row repeats the dark full-length track and overlays the
                        // performance bar and its number, which, unlike the energy number, is
                        // always shown.
                        grid.Add(Box(ColorDarkGray, fullWidth, barHeight, cornerRadius)
                            .HorizStart().VertiCenter().AirLeft().AirBelowSmall());
                        grid.AddToPrevCell(Box(GetMatchPerformanceColor(perf.RawPerformance), fullWidthPerf, barHeight,
                                cornerRadius)
                            .HorizStart().VertiCenter().AirLeft().AirBelowSmall());

                        grid.AddToPrevCell(BlackLabel(perf.RawPerformance.ToString())
                            .AirLeft()
                            .ExtraAir(left: 2)
                            .VertiCenter()
                            .AirBelowSmall());
                    }
                }
            }

            return grid;
        }

        /// <summary>
        /// Popup explaining the two bars; its link opens the roster page's performance-rating info
        /// in another popup.
        /// </summary>
        private StackLayout BuildMoreInfoStack() =>
            StackVertical.Add(
                BigHeaderLabel("Match report"),
                OrangeLabel("What do the two bars per player indicate?", false, default, true),
                Label("The upper bar is the amount of energy the player had left after the match."),
                Air,
                Label($"The lower bar is the player's performance rating in this match, on a scale from 1 (bad), to {(byte) 10} (outstanding)."),
                BigAir,
                InfoLabel("Read more about performance rating", LinkColor, "info-circle", ColorGreen)
                    .MakeClickable(async () => await Popup(App.Page.SquadTabRoster.BuildPlayerPerformanceInfo())))
                .ToPopup();

        /// <summary>
        /// Colour for a performance rating: 1 red, 2 orange, 3 yellow, 4–6 yellow-green, 7–10
        /// green; any other value, such as 0 or above 10, is white.
        /// </summary>
        public static Color GetMatchPerformanceColor(byte rawPerformance)
        {
            switch (rawPerformance)
            {
                case 1: return ColorRed;
                case 2: return ColorOrange;
                case 3: return Yellow;
                case 4: return YellowGreen;
                case 5: return YellowGreen;
                case 6: return YellowGreen;
                case 7: return ColorGreen;
                case 8: return ColorGreen;
                case 9: return ColorGreen;
                case 10: return ColorGreen;
                default: return ColorWhite;
            }
        }
    }
}
