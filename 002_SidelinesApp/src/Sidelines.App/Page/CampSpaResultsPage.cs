/*
 * Plays the training camp and spa results as an animation, then shows or skips a per-player
 * summary. ShowTrainingCampResults copies the incoming increases for the summary and starts
 * BuildSummaryGridAsync on a background task. It then primes a grid of fourteen SkillUpCell
 * containers and, on the main thread, runs a random lottery that shows each skill-up unit in a
 * free cell through ShowSkillup, followed by fixed energy and vitality counters. The View summary
 * and Skip summary buttons change the shared speed multiplier read by Delay and set the cancel
 * flags that each later animation step checks. When the animation ends, ShowSkillSummaryAsync
 * waits for the background grid and displays it, or SkipSummaryAsync returns to the camp tab.
 */
using Rg.Plugins.Popup.Events;
using System;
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

namespace Sidelines.App.Page
{
    public class CampSpaResultsPage : ElroFenContentPage
    {
        /// <summary>
        /// Stays hidden until ShowSkillSummaryAsync displays the summary.
        /// </summary>
        private readonly Label _mainHeader;
        /// <summary>
        /// Hosts every stage in turn: the camp header, the skill-up grid, the spa and
        /// energy/vitality labels, and finally the summary grid. It is cleared between stages.
        /// </summary>
        private readonly StackLayout _stackContent;
        private readonly ElroFenNeoButton _btnBackToSquad;
        private readonly ElroFenNeoButton _btnViewSummaryNow;
        private readonly ElroFenNeoButton _btnSkipSummary;
        /// <summary>
        /// Deep copy of the increases, taken before the animation consumes its own list.
        /// BuildSummaryGridAsync reads only this copy, so the summary shows full amounts even when
        /// the animation is cut short.
        /// </summary>
        private List<SkillIncreaseInfoForPlayerVm> _playerIncreaseInfoList;
        /// <summary>
        /// Started in ShowTrainingCampResults. Both summary methods poll its IsCompleted before
        /// reading the result.
        /// </summary>
        private Task<ElroFenGrid> _taskBuildSummaryGrid;
        /// <summary>
        /// Static, so one generator serves every instance. It picks which increase and which free
        /// cell come next, and it jitters the pause between skill-ups.
        /// </summary>
        private static readonly Random Rand = new Random();
        private int WaitTime = 250; // Speed of showing info;
        /// <summary>
        /// Static factor that Delay applies to every scaled wait: 1 at the start of each run, 0.3
        /// after View summary and 0.1 after Skip summary. Waits made with Task.Delay directly are
        /// not scaled.
        /// </summary>
        private static double _animationSpeedMultiplier = 1;
        /// <summary>
        /// True from the moment the skill-up grid is shown until the spa stage ends. Both summary
        /// wait conditions require it to be false.
        /// </summary>
        private bool _isShowingSkillups;
        /// <summary>
        /// Ends the lottery loop and makes every later animation step skip its fades and waits. It
        /// is set by both buttons and by both summary methods.
        /// </summary>
        private bool _shouldCancelSkillupAnimation;
        /// <summary>
        /// Set only by Skip summary. It routes the end of the run to SkipSummaryAsync and makes
        /// BuildSummaryGridAsync stop adding rows.
        /// </summary>
        private bool _shouldSkipSummary;

        public CampSpaResultsPage() : base(true, true)
        {
            // The page is its own back target during the animation; ShowSkillSummaryAsync and
            // SkipSummaryAsync switch it to the camp tab.
            BackPage = this;
            Container.Add
            (
                _mainHeader = BigHeaderLabel("Training camp & spa").Hide<Label>(),
                Air,
                _stackContent = StackVertical.VertiFillExp(),
                StackHorizontal.Add
                (
                    _btnViewSummaryNow = Button("View summary", () =>
                    {
                        // Speeds up the remaining Delay calls to 30 percent, including ShowSkillup
                        // holds already in progress, and stops the lottery. The summary is still
                        // shown because _shouldSkipSummary stays false.
                        _animationSpeedMultiplier = 0.3;
                        _shouldCancelSkillupAnimation = true;
                        _btnViewSummaryNow?.Hide();
                        _btnSkipSummary?.Hide();
                    }, 5000)
                    .AirRightTiny()
                    .Hide<ElroFenNeoButton>()
                    .Disable(),
                    _btnSkipSummary = Button("Skip summary", () =>
                    {
                        // Works like View summary but at 10 percent speed. It also sets
                        // _shouldSkipSummary, so the background grid build stops early and the run
                        // ends in SkipSummaryAsync.
                        _animationSpeedMultiplier = 0.1;
                        _shouldCancelSkillupAnimation = true;
                        _shouldSkipSummary = true;
                        _btnViewSummaryNow?.Hide();
                        _btnSkipSummary?.Hide();
                    }, 5000)
                    .Hide<ElroFenNeoButton>()
                    .AirLeftTiny()
                    .Disable(),
                    _btnBackToSquad = Button("Leave resort", async () =>
                    {
                        await LeaveResortAsync();
                    }, 1500)
                    .Hide<ElroFenNeoButton>()
                    .Disable()
                ).VertiEnd()
            );
            _stackContent.Padding = new Thickness(5, 5, 5, 10);
        }

        protected override void OnDisappearing()
        {
            Dispose();
        }

        private async Task LeaveResortAsync()
        {
            // Disables the camp tab's start button briefly before navigating back to that tab.
            App.Page.SquadTabCamp.DisableStartCampButtonForASmallWhile();
            await App.Page.SquadTabCamp.NavigateTo(true, true);
        }

        /// <summary>
        /// Pairs a grid container with a busy flag. The lottery only picks cells whose IsBusy is
        /// false, and ShowTrainingCampResults polls the flags to know when all animations have
        /// ended.
        /// </summary>
        public class SkillUpCell
        {
            public StackLayout Container { get; }
            public bool IsBusy { get; set; }
            public SkillUpCell(StackLayout container)
            {
                Container = container;
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it and rely on IsBusy instead. IsBusy is set before
        /// the first await, so a caller that checks it right after the call already sees the cell
        /// as taken, and the lottery cannot hand the same cell out twice.
        /// </summary>
        private async void ShowSkillup(SkillUpCell cell, string name, int skillId, bool isSuperFastPriming)
        {
            cell.IsBusy = true;
            // Builds the item before switching to the main thread: the player name above the
            // uppercased skill name and an up arrow.
            var stack = StackVertical.VertiCenter();
            stack.Add
            (
                OrangeHeaderLabel(name).HorizCenter().VertiCenter(),
                StackHorizontal.Add
                (
                    Label(PlayerViewBuilder.GetSkillName(skillId).ToUpper())
                    .Color(Styling.ColorWhite)
                    .AirRightSmall()
                    .VertiCenter()
                )
                .Add
                (
                    UpArrow()
                )
                .HorizCenter()
                .VertiCenter()
            );
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                stack.Opacity = 0.6;
                stack.Show();
                // Replaces whatever the cell showed before. Priming runs keep the container
                // invisible, so nothing shows on screen.
                cell.Container.Clear();
                if (isSuperFastPriming)
                {
                    cell.Container.Invisible();
                }
                else
                {
                    cell.Container.Visible();
                }
                cell.Container.Add(stack);
                // Grows and fades in over five steps: 0.7, 0.8, 0.9, 1.0, 1.1. Math.Round keeps
                // the counter at one decimal, since repeated additions of 0.1 do not give exact
                // decimals and the 1.1 bound must still be reached.
                for (double j = 0.7; j <= 1.1; j = Math.Round(j + 0.1, 1))
                {
                    stack.Scale = j;
                    stack.Opacity = j;
                    if (!isSuperFastPriming)
                    {
                        // Calls Task.Delay directly, so this 5 ms pop-in is not scaled by the
                        // multiplier.
                        await Task.Delay(5);
                    }
                }
                // Settles back to full size after overshooting to 1.1.
                stack.Scale = 1;
                stack.Opacity = 1;
                if (!isSuperFastPriming)
                {
                    // Ten scaled waits instead of one, so a speed change from a button takes
                    // effect at the next 175 ms slice. At normal speed the item is held about 1750
                    // ms.
                    for (int i = 0; i < 10; i++)
                    {
                        await Delay(175);
                    }
                    await stack.FadeOut(1, 0);
                }
            });
            // Reached only after the main-thread work, including the hold and the fade, has
            // finished, so the cell stays unavailable for that whole time.
            cell.IsBusy = false;
        }

        private static Task Delay(int ms)
        {
            // Reads the shared multiplier at the time of each call. For example, Delay(500) waits
            // 500 ms at normal speed but scales to 50 ms after Skip summary.
            return Task.Delay((ms * _animationSpeedMultiplier).ToInt());
        }

        public async Task ShowTrainingCampResults(List<SkillIncreaseInfoForPlayerVm> playerIncreaseInfoList)
        {
            BackPage = this;
            await NavigateTo(true, true);
            // Resets any speed left over from an earlier run, since the multiplier is static.
            _animationSpeedMultiplier = 1;

            // Copy list for summary later, we'll remove increases from the animation:
            _playerIncreaseInfoList = new List<SkillIncreaseInfoForPlayerVm>();
            foreach (var p in playerIncreaseInfoList)
            {
                var infoCopy = new SkillIncreaseInfoForPlayerVm
                {
                    PlayerGuid = p.PlayerGuid
                };
                _playerIncreaseInfoList.Add(infoCopy);
                foreach (var i in p.Increases)
                {
                    infoCopy.Increases.Add(new SkillIncreaseInfoVm
                    {
                        Increase = i.Increase,
                        OldValue = i.OldValue,
                        SkillId = i.SkillId
                    });
                }
            }

            // Prep the summary behind the scenes:
            _taskBuildSummaryGrid = Task.Run(BuildSummaryGridAsync);

            // Seven rows with two containers added after each give fourteen cells, so at most
            // fourteen skill-ups are on screen at once.
            var skillUpCells = new List<SkillUpCell>();
            var skillupGrid = Grid(GridLength.Star, GridLength.Star)
            .RowSpacing(30)
            .MarginTop(20);
            for (var i = 1; i <= 7; i++)
            {
                skillupGrid.AddRow();
                for (var j = 1; j <= 2; j++)
                {
                    var skillupCont = StackVertical;
                    skillupGrid.Add(skillupCont);
                    var cell = new SkillUpCell(skillupCont);
                    skillUpCells.Add(cell);
                    // Primes each cell with an invisible item and no delays while the grid is not
                    // yet on the page.
                    ShowSkillup(cell, "Priming", 1, true);
                }
            }
            // Waits until every priming call has set its cell back to idle.
            while (skillUpCells.Any(c => c.IsBusy))
            {
                await Delay(50);
            }

            // Snapshot used to turn each increase's player guid into a name. Increases whose
            // player is missing from it are dropped in the loop.
            var playerListCopy = await BuildPlayerListCopyAsync();

            // Prep skillups to animate:
            var allIncreases = new List<SkillIncreaseInfoVm>();
            foreach (var p in playerIncreaseInfoList)
            {
                foreach (var i in p.Increases)
                {
                    // Flattens the per-player increases into one list, storing the player guid on
                    // each entry. These are new objects, so decrementing them leaves the caller's
                    // list and the summary copy untouched.
                    allIncreases.Add(new SkillIncreaseInfoVm
                    {
                        PlayerGuidOnlyUsedByAppAsHelperStorage = p.PlayerGuid,
                        Increase = i.Increase,
                        OldValue = i.OldValue,
                        SkillId = i.SkillId
                    });
                }
            }

            var campHeader = BigHeaderLabel("The training camp is underway...")
            .HorizCenter()
            .Invisible();

            // Everything from here to the end of the summary runs inside one main-thread call, and
            // the screen is kept on for its whole length.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = true;
                _stackContent.Clear();
                _stackContent.Add(campHeader);
                await campHeader.FadeIn();
                await Delay(500);
                await campHeader.FadeOut();
                campHeader.Hide();
                _stackContent.Add(skillupGrid);
                _isShowingSkillups = true;
                // Not awaited (async void), so the buttons fade in while the lottery starts.
                FadeInSkipButtons();

                // Run the increase lottery:
                while (allIncreases.Any() && !_shouldCancelSkillupAnimation)
                {
                    // Picks an entry rather than a unit, so each entry has equal odds on each pass
                    // whatever amount it has left.
                    var idx = Rand.Next(0, allIncreases.Count);
                    var increase = allIncreases[idx];
                    var player = playerListCopy.FirstOrDefault(p => p.Guid == increase.PlayerGuidOnlyUsedByAppAsHelperStorage);
                    if (player == null)
                    {
                        allIncreases.RemoveAt(idx); // Player (somehow) has been removed since the increase.
                        continue;
                    }
                    var name = player.FullName;
                    // Show a skill-up in a free cell, if one is available:
                    var availableCells = skillUpCells.Where(c => !c.IsBusy).ToList();
                    // When all fourteen cells are busy, the unit is still consumed below without
                    // being shown.
                    if (availableCells.Any())
                    {
                        var cell = availableCells[Rand.Next(0, availableCells.Count)];
                        ShowSkillup(cell, name, increase.SkillId, false);
                    }

                    // Random pause before scaling: Rand.Next(50, 150) yields 50 to 149, giving 125
                    // to about 372 ms. For example, 250 * 100 * 0.01 = 250 ms.
                    await Delay(Convert.ToInt32(WaitTime * Rand.Next(50, 150) * 0.01));
                    // One unit per pass, so an entry with Increase 3 is removed on its third draw.
                    increase.Increase--;
                    if (increase.Increase < 1)
                    {
                        allIncreases.RemoveAt(idx);
                    }
                }

                // Wait for final skillups to finish:
                while (skillUpCells.Any(c => c.IsBusy))
                {
                    // Unscaled polling until every ShowSkillup call, including its hold and fade,
                    // has ended.
                    await Task.Delay(50);
                }

                _stackContent.Clear();

                // Energy & Vitality animations:
                if (!_shouldCancelSkillupAnimation)
                {
                    var spaHeader = BigHeaderLabel("Players are relaxing at the spa...")
                    .HorizCenter()
                    .Invisible();
                    _stackContent.Add(spaHeader);
                    if (!_shouldCancelSkillupAnimation)
                    {
                        await spaHeader.FadeIn();
                        await Delay(500);
                        await spaHeader.FadeOut();
                        spaHeader.Hide();
                    }
                    _stackContent.Clear();
                    var energyVitalityHeader = BigHeaderLabel(PlayerViewBuilder.GetSkillName(8))
                        .HorizCenter()
                        .Invisible();
                    _stackContent.Add(energyVitalityHeader);
                    if (!_shouldCancelSkillupAnimation)
                    {
                        await energyVitalityHeader.FadeIn();
                    }
                    var lblAmount = BigHeaderLabel("+0")
                        .Green()
                        .Invisible()
                        .HorizCenter()
                        .MarginTop(-10);
                    _stackContent.Add(lblAmount);
                    if (!_shouldCancelSkillupAnimation)
                    {
                        await lblAmount.FadeIn();
                    }
                    // Counts +1 to +15 for skill 8. When cancelled, the text still reaches +15
                    // because only the waits are skipped.
                    for (int i = 1; i <= 15; i++)
                    {
                        lblAmount.Text = i.NiceWithPlusOrMinus();
                        if (!_shouldCancelSkillupAnimation)
                        {
                            await Delay(50);
                        }
                    }
                    if (!_shouldCancelSkillupAnimation)
                    {
                        await Delay(500);
                        if (!_shouldCancelSkillupAnimation)
                        {
                            await lblAmount.FadeOut();
                        }
                        if (!_shouldCancelSkillupAnimation)
                        {
                            await energyVitalityHeader.FadeOut();
                        }
                        // Reuses the same header and label for skill 9, which counts only to +2.
                        energyVitalityHeader.Text = PlayerViewBuilder.GetSkillName(9);
                        lblAmount.Text = "+0";
                        if (!_shouldCancelSkillupAnimation)
                        {
                            await energyVitalityHeader.FadeIn();
                            if (!_shouldCancelSkillupAnimation)
                            {
                                await lblAmount.FadeIn();
                            }
                            for (int i = 1; i <= 2; i++)
                            {
                                lblAmount.Text = i.NiceWithPlusOrMinus();
                                if (!_shouldCancelSkillupAnimation)
                                {
                                    await Delay(300);
                                }
                            }
                        }
                        if (!_shouldCancelSkillupAnimation)
                        {
                            await Delay(500);
                        }
                        if (!_shouldCancelSkillupAnimation)
                        {
                            await lblAmount.FadeOut();
                        }
                        if (!_shouldCancelSkillupAnimation)
                        {
                            await energyVitalityHeader.FadeOut();
                        }
                    }
                }

                // Cleared before the summary step, since both summary methods wait for it to be
                // false.
                _isShowingSkillups = false;

                _btnViewSummaryNow.Hide();
                _btnSkipSummary.Hide();

                if (_shouldSkipSummary)
                {
                    await SkipSummaryAsync();
                }
                else
                {
                    await ShowSkillSummaryAsync();
                }
                // Released only after the chosen summary method returns.
                DeviceDisplay.KeepScreenOn = false;
            });
        }

        /// <summary>
        /// Each button is made invisible, shown and enabled before fading in, so it only appears
        /// through the fade.
        /// </summary>
        private async void FadeInSkipButtons()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                _btnViewSummaryNow.Invisible().Show().Enable();
                _btnSkipSummary.Invisible().Show().Enable();
                await Task.WhenAll(new Task[]
                {
                    _btnViewSummaryNow.FadeIn(),
                    _btnSkipSummary.FadeIn()
                });
            });
        }

        private async Task ShowSkillSummaryAsync()
        {
            _shouldCancelSkillupAnimation = true;
            // Shows a spinner only when something still has to be waited for; normally the grid
            // has been building since the run started.
            if (_isShowingSkillups || _taskBuildSummaryGrid == null || !_taskBuildSummaryGrid.IsCompleted)
            {
                await SpinnerStartAsync("Compiling summary...");
            }

            // Polls until the animation flag is clear and the background build has completed. On a
            // false result, the camp tab is shown with a message instead of the summary.
            if (!await Toolkit.WaitFor
            (
                () => !_isShowingSkillups && (_taskBuildSummaryGrid?.IsCompleted ?? false),
                "Camp results summary",
                100,
                90,
                false
            ))
            {
                // Wait time timed out, OR failed:
                await App.Page.SquadTabCamp.NavigateTo(true, true);
                Notify("Summary failed to generate! No skill-ups were lost.");
                return;
            }

            // Falls back to Placeholder when the task is missing or produced null.
            var summaryGrid = _taskBuildSummaryGrid != null ? (await _taskBuildSummaryGrid) ?? (View)Placeholder : Placeholder;
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                _mainHeader.Show();
                _stackContent.SetContent(summaryGrid);
                _btnBackToSquad.Enable().Show();
            });
            await SpinnerStopAsync();
            // From now on, going back leads to the camp tab rather than this page.
            BackPage = App.Page.SquadTabCamp;
        }

        private async Task SkipSummaryAsync()
        {
            _shouldCancelSkillupAnimation = true;
            // The result is ignored, so the page leaves either way. Because _shouldSkipSummary
            // makes the background build break out early, its completion is usually quick.
            await Toolkit.WaitFor
            (
                () => !_isShowingSkillups && (_taskBuildSummaryGrid?.IsCompleted ?? false),
                "Camp skip summary",
                100,
                15,
                true
            );
            BackPage = App.Page.SquadTabCamp;
            await LeaveResortAsync();
        }

        /// <summary>
        /// Runs through Task.Run alongside the animation. For each player it adds a name row
        /// spanning all cells, then one row per increase with the skill name and that many up
        /// arrows, then fixed energy and vitality rows.
        /// </summary>
        private async Task<ElroFenGrid> BuildSummaryGridAsync()
        {
            var grid = Grid(GridLength.Auto, GridLength.Star);
            var skillNameVita = PlayerViewBuilder.GetSkillName(9);
            var skillNameEnergy = PlayerViewBuilder.GetSkillName(8);
            // Keys the squad by guid for lookup; a duplicate guid would make ToDictionary throw.
            var squad = (await BuildPlayerListCopyAsync()).ToDictionary(p => p.Guid, p => p);
            // Covers skill ids 1 to 7 only; any other id in an increase falls back to "Unknown
            // skill".
            var skillNames = Enumerable.Range(1, 7).ToDictionary(x => x, x => PlayerViewBuilder.GetSkillName(x));
            foreach (var i in _playerIncreaseInfoList)
            {
                // Checked per player and again per increase, so Skip summary cuts the build short;
                // the partly built grid is still returned.
                if (_shouldSkipSummary)
                {
                    break;
                }
                var increases = i.Increases;
                if (increases.None())
                {
                    // Skip if no improvements to build for this player
                    continue;
                }
                // Leaves out players who are no longer in the squad.
                if (!squad.TryGetValue(i.PlayerGuid, out var player))
                {
                    continue;
                }
                var playerName = player.FullName;

                grid.AddRow();

                grid.AddToAllCells
                (
                    OrangeLabel(playerName.ToUpperSafe()).AirBelowSmall()
                );

                // Lists the smallest increases first, ties broken by skill id. For example, +2 on
                // skill 5 and +1 on skill 3 list skill 3 first.
                foreach (var inc in increases.OrderBy(i => i.Increase).ThenBy(i => i.SkillId))
                {
                    if (_shouldSkipSummary)
                    {
                        break;
                    }
                    var upArrows = StackHorizontal;
                    // Adds one arrow per point of increase; an increase of 0 or less leaves the
                    // row empty.
                    for (var j = 0; j < inc.Increase; j++)
                    {
                        upArrows.Add(UpArrow().AirRightSmall());
                    }

                    if (!skillNames.TryGetValue(inc.SkillId, out var skillName))
                    {
                        skillName = "Unknown skill";
                    }

                    grid.AddRow();

                    grid.Add
                    (
                        Label(skillName).AirRight()
                    );

                    grid.Add
                    (
                        upArrows.AirBelowSmall()
                    );
                }

                // Uses fixed values that match the +15 energy and +2 vitality counts shown in the
                // animation.
                grid.AddRow();
                grid.Add
                (
                    Label(skillNameEnergy).AirRight()
                );
                grid.Add
                (
                    GreenLabel(15.NiceWithPlusOrMinus()).AirBelowSmall()
                );
                var heartbeats = StackHorizontal;
                for (var j = 0; j < 2; j++)
                {
                    heartbeats.Add
                    (
                        RedLabel("heartbeat")
                        .FaSolid()
                        .VertiCenter()
                        .MarginTop(2)
                        .AirRightSmall()
                    );
                }
                grid.AddRow();
                grid.Add
                (
                    Label(skillNameVita).AirRight()
                );
                grid.Add
                (
                    heartbeats.AirBelowBig()
                );
            }
            return grid;
        }
    }
}
