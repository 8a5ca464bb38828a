/*
 * Runs the match-finding tab. The manager can join or leave the league match queue, see a line-up
 * strength score per position, and see an energy warning. The constructor builds the layout once.
 * It connects club-info and player-list change events to UpdatePlayerGridAsync, and page
 * navigation to AnimateLineUpScoresAsync. Queue joins go through the periodic refresh job
 * "QueueForMatch". Joins and leaves both end in HandleMatchRequestResult, which syncs the queue
 * layout, opens a played match, or shows a popup for the result code.
 * Toolkit.IsWaitingForMatchQueueCall is shared by QueueForMatch and LeaveMatchQueue so that only
 * one queue request runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Page.Squad;
using Sidelines.App.Service;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Page.Match
{
    public class MatchTabFindMatch : ElroFenContentPage
    {
        /// <summary>
        /// Cooldown in seconds for the two queue buttons, and for the edit link on Find match,
        /// after a click or after a played match.
        /// </summary>
        const int EnterLeaveBtnDisableTimeSecOnClick = 10;

        private readonly ElroFenLink _lnkEditLineUp;
        private readonly ElroFenNeoButton _queBtnExitMatchQueue;
        private readonly ElroFenNeoButton _queBtnFindMatch;
        private readonly ElroFenGrid _gridLookingForOpponentStatusText;
        private readonly Label _lblLookingForAnOpponent;
        private readonly StackLayout _stackPlayerGrid;
        private readonly Label _lblDefScore;
        private readonly Label _lblMidScore;
        private readonly Label _lblAttScore;
        private readonly Label _lblArePlayersReadyToWin;
        private readonly Frame _frameMediumEnergy;
        private readonly Frame _frameLowEnergy;
        private readonly BoxView _hitBoxEditLineUp;
        /// <summary>
        /// Both data-change events can fire UpdatePlayerGridAsync close together. The lock makes
        /// each rebuild finish, including setting the grid on the main thread, before the next one
        /// starts, so an older build cannot overwrite a newer one.
        /// </summary>
        private readonly AsyncLock _updatePlayerGridAsyncLock = new AsyncLock();

        /// <summary>
        /// Fields are assigned inside the Container.Add expression, so every control a later method
        /// toggles exists before the constructor ends.
        /// </summary>
        public MatchTabFindMatch()
            : base(true, true)
        {
            TabContainer = App.Page.MatchTabContainer;
            Title = "FIND MATCH";
            BackPage = App.Page.HomeTabOverview;

            // The popup content is built inside this lambda, so the custom-rating footnote below
            // is chosen each time the lambda runs, not once when the page is built.
            var moreInfoLink = MoreInfoLink(() =>
            {
                var popup = StackVertical.Add(
                    BigHeaderLabel("Line-up score"),
                    LabelFromSpans(
                        Span("Defender line-up score is equal to the total line-up score for the defenders in your line-up. The same applies to midfielders and attackers." + Environment.NewLine + Environment.NewLine + "Each individual player's line-up score is equal to" + Environment.NewLine),
                        Span("Rating"), Span(" * ", true).Color(Sidelines.App.Domain.Styling.ColorOrange), Span("energy %"), Span(" * ", true).Color(Sidelines.App.Domain.Styling.ColorOrange), Span("role mastery"), Span(" * ", true).Color(Sidelines.App.Domain.Styling.ColorOrange), Span("raise perf inc.")
                    ),
                    BigAir);

                // The footnote either says Custom Rating replaces Rating in the formula, or
                // explains that Rating alone does not drive match performance.
                if (DmCustomRating!.IsUsingCustomRating)
                {
                    popup.Add(
                        LabelFromSpans(Span("* Using "), Span("Custom Rating").Orange(), Span(" instead of default Rating"))
                    );
                }
                else
                {
                    popup.Add(
                        Label("* Rating in itself does not affect match performance - rather it is Shooting, Intuition and the other skills that determine what the player will try to do, as well as how skilled he's at it.")
                    );
                }

                return popup;
            });

            // Layout from top to bottom: header, then three hidden messages (ready, medium energy,
            // low energy) that UpdatePlayerGridAsync shows. Then the three-column Def/Mid/Att
            // score grid, the player position stack, the queue status text, and both queue
            // buttons. The score labels start as "0", so the first animation counts up from zero.
            Container.Add(

            new[]
            {
                StackVertical.VertiFillExp().Add(
                    BigHeaderLabel("Find Match"),
                    _lblArePlayersReadyToWin = Label(
                            "Players ready to win?" +Environment.NewLine+ "Hit find match below to find out!")
                        .HorizCenter().TextHorizCenter().Hide(),
                    _frameMediumEnergy = StackVertical.HorizCenter().Padding(5).Add(
                            Label("Reduced player energy levels.").HorizCenter(),
                            Label("Match performance sub-optimal.").TextHorizCenter().AirBelow(),
                            StackHorizontal.HorizCenter().Add(
                                Label("hot-tub").FaSolid().MarginTop(2.5).AirRight(),
                                ElroFenLink("Book camp and spa", async () => await App.Page.SquadTabCamp.NavigateTo(), true, false, 1000))
                        ).ToSmoothFrame(Sidelines.App.Domain.Styling.LinkColor, cornerRadius:2).HorizCenter().Hide(),
                    _frameLowEnergy = StackVertical.HorizCenter().Padding(5).Add(
                            Label("Player energy levels low!").HorizCenter(),
                            Label("Match performance greatly reduced.").TextHorizCenter().AirBelow(),
                            StackHorizontal.HorizCenter().Add(
                                Label("hot-tub").FaSolid().MarginTop(2.5).AirRight(),
                                ElroFenLink("Book camp and spa", async () => await App.Page.SquadTabCamp.NavigateTo(), true, false, 1000))
                        ).ToSmoothFrame(Sidelines.App.Domain.Styling.ColorRed, cornerRadius:2).HorizCenter().Hide(),
                    Air.VertiEndExp(),
                    Grid(GridLength.Star, GridLength.Star, GridLength.Star).AirAboveSmall().VertiCenterExp()
                        .AddRow()
                        .AddToAllCells(base.BoxHeader("Line-up score"))
                        .AddToAllCells(_lnkEditLineUp = ElroFenLink("edit", async () =>
                            {
                                // Before the roster page opens, the player-list refresh job runs
                                // only if the refresh service reports it as due, with the spinner
                                // shown while it runs.
                                await App.PeriodicRefreshService.RunIfDue("PeriodicPlayerListRefresh",
                                    SpinnerStartAsync, SpinnerStopAsync);

                                await App.Page.SquadTabRoster!.NavigateTo();
                            }, true, false, 1000).FaSolid().HorizStart().VertiCenter().AirLeft())
                        .AddToAllCells(_hitBoxEditLineUp = CreateHitbox(_lnkEditLineUp, 25, 20).MarginBottom(1.5).HorizStart().VertiCenter().AirLeft())
                        .AddToAllCells(moreInfoLink.HorizEnd().VertiCenter().MarginBottom(2.5).AirRight())
                        .AddToAllCells(CreateHitbox(moreInfoLink, 25, 20).HorizEnd().MarginBottom(2.5).VertiCenter().AirRight())
                        .AddAirRow(10)
                        .AddRow()
                        .Add(_lblDefScore = BigHeaderLabel("0", new Thickness(0)).White().TextHorizStart().VertiCenter())
                        .Add(_lblMidScore = BigHeaderLabel("0", new Thickness(0)).White().TextHorizStart().VertiCenter())
                        .Add(_lblAttScore = BigHeaderLabel("0", new Thickness(0)).White().TextHorizStart().VertiCenter())
                        .AddRow()
                        .Add(Label("Def").UpperSmall().HorizCenter().VertiStart()
                            .Color(Sidelines.App.Domain.Styling.ColorLighterGray))
                        .Add(Label("Mid").UpperSmall().HorizCenter().VertiStart()
                            .Color(Sidelines.App.Domain.Styling.ColorLighterGray))
                        .Add(Label("Att").UpperSmall().HorizCenter().VertiStart()
                            .Color(Sidelines.App.Domain.Styling.ColorLighterGray)),
                    _stackPlayerGrid = StackVertical.AirAbove(),
                    Air,
                    _gridLookingForOpponentStatusText = Grid(GridLength.Star).HorizCenter().AirBelowSmall()
                        .AddRow()
                        .Add(_lblLookingForAnOpponent = Label("Looking for an opponent...").TextHorizCenter())
                        .AddToPrevCell(MoreInfoLink(PopupMatchingInfo).HorizEnd().AirRightSmall(), null, 1, 1),
                    _queBtnFindMatch = Button("Find match", async () =>
                    {
                        // The pulse is handed to Uif and not awaited, so the cooldowns and the
                        // queue request below start without waiting for it. Two cycles of 250 +
                        // 250 + 350 ms take about 1.7 seconds.
                        Uif(async () => {
                            for (int i = 0; i < 2; i++)
                            {
                                // and say "looking for an opponent..." fading slowly
                                await _lblLookingForAnOpponent.FadeTo(0.5, 250);
                                await _lblLookingForAnOpponent.FadeTo(1.0, 250);
                                await Task.Delay(350);
                            }
                        });

                        // Both buttons and the edit link are locked for the cooldown, so the queue
                        // state cannot be toggled again while the request runs.
                        Uif(()=>
                        {
                            _queBtnFindMatch?.StartCooldownSec(EnterLeaveBtnDisableTimeSecOnClick);
                            _queBtnExitMatchQueue?.StartCooldownSec(EnterLeaveBtnDisableTimeSecOnClick);
                            _lnkEditLineUp.DisableForAWhile(EnterLeaveBtnDisableTimeSecOnClick);
                        });

                        // This click sends no request itself. It makes the refresh service run its
                        // "QueueForMatch" job immediately, the same job the service runs on its
                        // own schedule.
                        await App.PeriodicRefreshService.RunNow("QueueForMatch");

                    }, 1500),
                    _queBtnExitMatchQueue = Button("Cancel", async () =>
                    {
                        // Cooldowns start before the leave call, so neither button can be pressed
                        // again while LeaveMatchQueue waits for the queue flag and the server.
                        _queBtnFindMatch.StartCooldownSec(EnterLeaveBtnDisableTimeSecOnClick);
                        _queBtnExitMatchQueue?.StartCooldownSec(EnterLeaveBtnDisableTimeSecOnClick);

                        await LeaveMatchQueue();
                    }, 1500))
            });

            // Any change to club info or to the player list rebuilds the position grid and the
            // energy messages. Overlapping triggers wait on _updatePlayerGridAsyncLock.
            Data.OnClubInfoChanged += async (sender, args) => { await UpdatePlayerGridAsync(); };
            Data.OnNewPlayerListCopyAvailable += async (sender, args) => { await UpdatePlayerGridAsync(); };

            // Scores are recomputed on every visit and animate from the numbers currently shown to
            // the new ones.
            OnNavigatedTo += async (sender, args) =>
            {
                await AnimateLineUpScoresAsync();
            };

            SetQueueState(false);
        }

        /// <summary>
        /// Explains how league opponents are chosen. The popup-close timestamp is set before the
        /// popup is shown.
        /// </summary>
        private Task PopupMatchingInfo()
        {
            var popup = StackVertical.Add(
                BigPopupHeaderLabel("League matching"),
                Label("SL's divisions are quite large, and many teams gain significant strength during their stay in a division.").AirBelowSmall(),
                Label("Because of this range of team strength, some teams are considered more suitable opponents than others, when looking for a match.").AirBelowSmall(),
                Label("The higher your league Score, the stronger teams in your division will be considered suitable opponents.").AirBelowSmall()
            );

            Toolkit.DontClosePopupsOnEnteringMatchUntilUtc = DateTime.UtcNow.AddSeconds(30);

            return Popup(popup.ToPopup());
        }

        /// <summary>
        /// Builds the player position grid from the current formation and updates the energy
        /// message. The message is chosen from the average energy of players with shirt numbers 1
        /// to 11 and from the team's standing.
        /// </summary>
        private async Task UpdatePlayerGridAsync()
        {
            using var releaser = await _updatePlayerGridAsyncLock.LockAsync();

            var grid = StackVertical;

            // Returns without changes until formations, tactics, club info and the tactics page
            // all exist. A later data event calls this method again.
            if (InitData?.Formations?.HasItems() != true || Tactics == null || ClubInfo == null || App.Page?.SquadTabTactics == null)
            {
                return;
            }

            var lineUpAvgEnergy = 0;
            List<PlayerVm>? lineUp = null;
            // Uses the formation whose Id matches Tactics.FormationId, and falls back to the first
            // formation if none matches.
            var formation = InitData.Formations?.FirstOrDefault(f => f.Id == Tactics.FormationId) ?? InitData.Formations?.FirstOrDefault();
            var playerListCopy = await BuildPlayerListCopyAsync();
            // If the player list is empty, the earlier grid and messages stay as they were.
            if (playerListCopy.NoItems()) return;

            // Filtering the line-up and building the position grid run on the thread pool. Only
            // the visibility changes and SetContent return to the UI thread.
            await Task.Run(async () =>
            {
                // Only shirt numbers 1 to 11 count as the line-up. Zero, numbers above 11, and
                // null entries are left out of the energy average.
                lineUp = playerListCopy.Where(p => p is {CurrentRosterNumber: >= 1 and <= 11}).ToList();
                // Convert.ToInt32 rounds half to even. Energies 80 and 85 average 82.5, which
                // becomes 82.
                lineUpAvgEnergy = lineUp.HasItems() ? Convert.ToInt32(lineUp.Average(p => p.Skills[SkillId.Energy])) : 0;
                grid = await App.Page.SquadTabTactics.BuildPlayerPositionsAsync(formation, null, true, true);
            });

            if (lineUp.HasItems())
            {
                // Exactly one of the three messages is shown. "Ready" appears in division 1, at
                // rank 1 to 5, at rank 1 or higher with score 100 or more, or when average energy
                // is at least 90. Otherwise 80 to 89 gives the medium warning. For example, rank
                // 7, score 40 and energy 85 shows the medium warning, and energy 70 shows the low
                // warning.
                var showReadyToPlay = ClubInfo?.DivisionId == 1 || (Data.MyTeam is {Rank: >= 1} and ({Rank: <= 5} or {Score: >= 100} )) || lineUpAvgEnergy >= 90;
                var showMediumEnergyWarning = !showReadyToPlay && lineUpAvgEnergy >= 80;
                var showLowEnergyWarning = !showReadyToPlay && !showMediumEnergyWarning;

                Uif(() =>
                {
                    _lblArePlayersReadyToWin?.ShowWhen(showReadyToPlay);
                    _frameMediumEnergy?.ShowWhen(showMediumEnergyWarning);
                    _frameLowEnergy?.ShowWhen(showLowEnergyWarning);
                });
            }

            // The grid is replaced even when the line-up is empty, but the messages then keep
            // their previous visibility.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                return _stackPlayerGrid?.SetContent(grid);
            });
        }

        /// <summary>
        /// Computes the Def/Mid/Att line-up scores and steps each label from its shown number to
        /// the new score. It waits first until the roster page has received line-up data, and
        /// returns without changes if that wait reports failure.
        /// </summary>
        private async Task AnimateLineUpScoresAsync()
        {
            if (!await Toolkit.WaitFor(() => App.Page.SquadTabRoster is { DmPlayers.HasReceivedLineUpData: true },
                    "Tab queue needs roster.dmplayers", 100, 20, allowPublicLogging: true))
            {
                return;
            }

            List<string>[]? textsToShowPerLabel = null;
            await Task.Run(() =>
            {
                var defInLineUp = App.Page.SquadTabRoster!.DmPlayers.DefendersInLineUp;
                var midInLineUp = App.Page.SquadTabRoster!.DmPlayers.MidfieldersInLineUp;
                var attInLineUp = App.Page.SquadTabRoster!.DmPlayers.AttackersInLineUp;

                // Each player adds rating × energy% × raise performance multiplier × share of the
                // position. Rating 70, energy 90, multiplier 1.0 and DefPct 100 give 70 × 0.9 ×
                // 1.0 × 1.0 = 63. The sum is rounded once. An empty or null group scores 0.
                var defScoreOfficial =
                    defInLineUp?.Any() != true
                        ? 0
                        : Convert.ToInt32(defInLineUp.Sum(p => DmCustomRating.CustomRatingOrDefault(p) * p.Skills[SkillId.Energy] * .01 * FormulaService.GetRaisedWageMpAndPerfMp(p.RaiseLvl).perfMp * (p.DefPct * 0.01)));

                var midScoreOfficial =
                    midInLineUp?.Any() != true
                        ? 0
                        : Convert.ToInt32(midInLineUp.Sum(p => DmCustomRating.CustomRatingOrDefault(p) * p.Skills[SkillId.Energy] * .01 * FormulaService.GetRaisedWageMpAndPerfMp(p.RaiseLvl).perfMp * (p.MidPct * 0.01)));

                var attScoreOfficial = attInLineUp?.Any() != true
                    ? 0
                    : Convert.ToInt32(attInLineUp.Sum(p => DmCustomRating.CustomRatingOrDefault(p) * p.Skills[SkillId.Energy] * .01 * FormulaService.GetRaisedWageMpAndPerfMp(p.RaiseLvl).perfMp * (p.AttPct * 0.01)));

                // The starting point is parsed from the label text, which begins at "0" and later
                // holds the last animated value.
                var defScoreOld = Convert.ToInt32(_lblDefScore.Text);
                var midScoreOld = Convert.ToInt32(_lblMidScore.Text);
                var attScoreOld = Convert.ToInt32(_lblAttScore.Text);

                var labelVmScoreOfficial = new[] { defScoreOfficial, midScoreOfficial, attScoreOfficial };
                var labelVmScoreIncrements = new[] { defScoreOld, midScoreOld, attScoreOld };

                // When all three scores already match, textsToShowPerLabel stays null and no
                // animation runs.
                if (labelVmScoreIncrements[0] != labelVmScoreOfficial[0] || labelVmScoreIncrements[1] != labelVmScoreOfficial[1] || labelVmScoreIncrements[2] != labelVmScoreOfficial[2])
                {
                    // The 20-second cap limits how long frames are computed, not how long they
                    // play.
                    var maxAnimationTime = DateTime.UtcNow.AddSeconds(20);

                    // One list of frames per label, in Def, Mid, Att order to match the labels
                    // array.
                    textsToShowPerLabel = new List<string>[] { new(), new(), new() };

                    while (DateTime.UtcNow < maxAnimationTime && (labelVmScoreIncrements[0] != labelVmScoreOfficial[0] || labelVmScoreIncrements[1] != labelVmScoreOfficial[1] || labelVmScoreIncrements[2] != labelVmScoreOfficial[2]))
                    {
                        for (var i = 0; i < labelVmScoreOfficial.Length; i++)
                        {
                            if (labelVmScoreIncrements[i] != labelVmScoreOfficial[i])
                            {
                                // Each step is 7% of the remaining gap, rounded, at least 1 and
                                // never more than the gap, so every label reaches its target
                                // exactly. From 0 to 200 the steps are 14, then 13 (186 × 0.07 =
                                // 13.02), and so on down to 1 once the gap is 7 or less, because 7
                                // × 0.07 rounds to 0.
                                var incrementValue = Math.Min(Math.Max(1, Convert.ToInt32(Math.Abs(labelVmScoreIncrements[i] - labelVmScoreOfficial[i]) * 0.07)), Math.Abs(labelVmScoreIncrements[i] - labelVmScoreOfficial[i]));
                                labelVmScoreIncrements[i] = labelVmScoreIncrements[i] < labelVmScoreOfficial[i] ? labelVmScoreIncrements[i] + incrementValue : labelVmScoreIncrements[i] - incrementValue;
                                var textToShow = labelVmScoreIncrements[i].ToString();

                                textsToShowPerLabel[i].Add(textToShow);
                            }
                        }
                    }
                }
            });

            // At least one list has frames whenever the array exists, because the array is created
            // only when some score differs.
            if (textsToShowPerLabel.HasItems())
            {
                Toolkit.DelayWork();

                var tasks = new List<Task>();
                // The label references are read on the main thread before the per-label tasks
                // start.
                var labels = await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    return new[] { _lblDefScore, _lblMidScore, _lblAttScore };
                });

                for (var i = 0; i < textsToShowPerLabel.Length; i++)
                {
                    var textsToShowForThisLabel = textsToShowPerLabel[i];
                    if (textsToShowForThisLabel != null && textsToShowForThisLabel.HasItems())
                    {
                        // Labels play their frames at the same time. A label with a larger gap has
                        // more frames and finishes later.
                        tasks.Add(GiveAllTextsToLabelInQuickSuccession(textsToShowForThisLabel, labels[i]));
                    }
                }

                if (tasks.Any())
                {
                    await Task.WhenAll(tasks);
                }
            }
        }

        /// <summary>
        /// Plays the precomputed frames on the main thread with 10 ms between them, so 30 frames
        /// take at least about 300 ms. Awaiting the delay lets the UI draw each number in turn.
        /// </summary>
        private async Task GiveAllTextsToLabelInQuickSuccession(List<string> textsToShowForThisLabel, Label label)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                foreach (var textToShow in textsToShowForThisLabel)
                {
                    label.Text = textToShow;
                    await Task.Delay(10);
                }
            });
        }

        /// <summary>
        /// Leaves the server-side queue. It returns early when there is no valid manager id or no
        /// server host.
        /// </summary>
        private async Task LeaveMatchQueue()
        {
            if (Pref?.ManagerId.IsValid() != true || Pref.ServerHost.IsEmpty())
            {
                return;
            }

            // IsLookingForMatch is cleared first. The wait then gives an in-flight queue request
            // time to finish, and its result is not checked, so the leave goes ahead even if the
            // wait gives up.
            Toolkit.IsLookingForMatch = false;
            await Toolkit.WaitFor(() => !Toolkit.IsWaitingForMatchQueueCall,
                "Queue: !Toolkit.IsWaitingForMatchQueueCall", 100, 5, allowPublicLogging: false);
            // Taking the flag makes QueueForMatch return early while the leave call runs.
            Toolkit.IsWaitingForMatchQueueCall = true;

            // Exceptions from the API call or from handling its result are swallowed. The flag
            // below is reset in both cases.
            try
            {
                MatchResultVm? response;
                response = await Api.LeaveMatchQueue();

                await HandleMatchRequestResult(response);
            }
            catch { }

            Toolkit.IsWaitingForMatchQueueCall = false;
        }

        /// <summary>
        /// Sends one match request and handles the result. When a match is showing or the app is
        /// not visible, it leaves the queue and resets the queue layout instead of requesting.
        /// </summary>
        public async Task QueueForMatch()
        {
            if (Toolkit.IsShowingMatch || Sidelines.App.Service.AndroidHooks.IsAppVisible() != true)
            {
                await Api.LeaveMatchQueue();
                SetQueueState(false);
                Toolkit.IsLookingForMatch = false;
                return;
            }

            // Only one queue request may be in flight, so a call that arrives while one is running
            // returns at once.
            if (Toolkit.IsWaitingForMatchQueueCall)
            {
                return;
            }

            Toolkit.IsWaitingForMatchQueueCall = true;

            // The finally block releases the flag even when the request throws. The exception
            // still reaches the caller.
            try
            {
                var result = await Api.RequestMatch();
                await HandleMatchRequestResult(result);
            }
            finally
            {
                Toolkit.IsWaitingForMatchQueueCall = false;
            }
        }

        /// <summary>
        /// In the queued state the edit link, its hitbox and Find match are hidden, and the status
        /// text and Cancel are shown. The not-queued state is the reverse.
        /// </summary>
        private void SetQueueState(bool isQueued)
        {
            Uif(() =>
            {
                // Keep-screen-on comes from the Toolkit flags as they are when the UI action runs,
                // not from isQueued.
                DeviceDisplay.KeepScreenOn = Toolkit.IsLookingForMatch || Toolkit.IsEnteringMatch || Toolkit.IsShowingMatch;
                _lnkEditLineUp.EnableWhen(!isQueued);
                _hitBoxEditLineUp.IsEnabled = !isQueued;
                _lnkEditLineUp.ShowWhen(!isQueued);
                _hitBoxEditLineUp.ShowWhen(!isQueued);
                _queBtnFindMatch.ShowWhen(!isQueued);
                _gridLookingForOpponentStatusText.ShowWhen(isQueued);
                _queBtnExitMatchQueue.ShowWhen(isQueued);
            });
        }

        /// <summary>
        /// Shows a message with a Tactics button. The button closes all popups before it navigates,
        /// so the tactics page is not covered.
        /// </summary>
        private async Task PopupTacticsIncompleteWithNavigate(string title, string text)
        {
            var popup = StackVertical.Add(
                BigHeaderLabel(title),
                Label(text).HorizCenter().TextHorizCenter(),
                Button("Tactics", async () =>
                {
                    if (App.Page?.SquadTabTactics != null)
                    {
                        await Toolkit.CloseAllPopupsAsync(false);
                        await App.Page.SquadTabTactics.NavigateTo();
                    }
                }, 1500).AirAboveBig()
            );

            await Popup(popup.ToPopup());
        }

        /// <summary>
        /// Applies a queue or leave response. A played success opens the match, an unplayed success
        /// pulses the status text, and every other result code shows its own popup or goes to
        /// HandleError.
        /// </summary>
        private async Task HandleMatchRequestResult(MatchResultVm matchResult)
        {
            // When the server reports the team as queued, the queued layout is set before any
            // popup or match view starts.
            if (matchResult.IsQueued)
            {
                SetQueueState(matchResult.IsQueued);
                Toolkit.IsLookingForMatch = matchResult.IsQueued;
            }

            if (matchResult.ResultCode == ResultCode.Success)
            {
                if (matchResult.MatchWasPlayed)
                {
                    // Back navigation is blocked for 10 seconds while the match view opens.
                    Toolkit.DontAllowBackBeforeUtc = DateTime.UtcNow.AddSeconds(10);

                    Uif(() =>
                    {
                        _queBtnFindMatch.StartCooldownSec(EnterLeaveBtnDisableTimeSecOnClick);
                        _queBtnExitMatchQueue.StartCooldownSec(EnterLeaveBtnDisableTimeSecOnClick);
                    });

                    // The match is saved before any flags change and before the match view is
                    // shown.
                    await Task.Run(() => Toolkit.SaveLastMatchToDevice(matchResult));

                    // Daily stats count league matches only. The first argument is always the
                    // manager's own side, so HomeScore counts when playing at home.
                    if (!matchResult.IsFriendly && !matchResult.IsTournamentMatch && !matchResult.IsWeekly)
                    {
                        var playerscore = matchResult.IsPlayingAtHome ? matchResult.HomeScore : matchResult.AwayScore;
                        var npcScore = matchResult.IsPlayingAtHome ? matchResult.AwayScore : matchResult.HomeScore;
                        Toolkit.AddDailyMatchStat(playerscore, npcScore);
                    }

                    // The last-seen event index resets to 0 before this new match is shown.
                    Pref.LastMatchEvtIdxSeen = 0;
                    Toolkit.IsLookingForMatch = false;

                    Toolkit.LastMatch = matchResult;

                    // Marks the next 10 seconds as entering a match. SetQueueState also reads this
                    // flag through Toolkit.IsEnteringMatch for keep-screen-on.
                    Toolkit.IsEnteringMatchUntilUtc = DateTime.UtcNow.AddSeconds(10);

                    await Toolkit.ShowMatchAsync(matchResult, false, false, false);
                }
                else // No match available right now
                {
                    Uif(async () => {
                        for (int i = 0; i < 2; i++)
                        {
                            // and say "looking for an opponent..." fading slowly
                            await _lblLookingForAnOpponent.FadeTo(0.5, 250);
                            await _lblLookingForAnOpponent.FadeTo(1.0, 250);
                            await Task.Delay(350);
                        }
                    });
                }
            }

            // Runs for every result code, so the layout and IsLookingForMatch always end on the
            // server's IsQueued value.
            SetQueueState(matchResult.IsQueued);
            Toolkit.IsLookingForMatch = matchResult.IsQueued;

            // Success returns here with no popup.
            if (matchResult.ResultCode == ResultCode.Success)
            {
                return;
            }
            else if (matchResult.ResultCode == ResultCode.QueueDisabledWhileHasFriendlyInvite)
            {
                await Popup("Friendly match pending", "You have a friendly match invite pending. To queue for a match, first cancel or play your friendly.");
            }
            else if (matchResult.ResultCode == ResultCode.IsBetweenSeasons)
            {
                await Popup("Between seasons", "The current season has ended.");
            }
            else if (matchResult.ResultCode == ResultCode.QueueFormationInvalid)
            {
                await PopupTacticsIncompleteWithNavigate("Formation invalid", "Visit the Tactics page to select a new formation");
            }
            else if (matchResult.ResultCode == ResultCode.QueueRosterMissingCaptain)
            {
                await PopupTacticsIncompleteWithNavigate("Captain missing", "Visit the Tactics page to assign your team's captain");
            }
            else if (matchResult.ResultCode == ResultCode.QueueRosterMissingPenaltyTaker)
            {
                await PopupTacticsIncompleteWithNavigate("Penalty taker missing", "Visit the Tactics page to assign your team's penalty taker");
            }
            else if (matchResult.ResultCode == ResultCode.QueueRosterMissingCornerTaker)
            {
                await PopupTacticsIncompleteWithNavigate("Corner taker missing", "Visit the Tactics page to assign your team's corner taker");
            }
            else if (matchResult.ResultCode == ResultCode.QueueRosterHasDuplicatePlayerIds)
            {
                await Popup("Squad error", $"Rare error: You have a clone in your team. Please sack him.{Environment.NewLine}{Environment.NewLine}Additional info: " + matchResult.NotReadyForMatchReason);
            }
            else if (matchResult.ResultCode == ResultCode.QueueRosterIncomplete)
            {
                await Popup("Roster incomplete", "Your match line-up is incomplete. Shirt numbers 1 to 14 must be assigned to non-injured, non-banned players");
            }
            else if (matchResult.NotReadyForMatchReason.IsNotEmpty())
            {
                await Popup("Could not queue", "Reason:" +Environment.NewLine+ matchResult.NotReadyForMatchReason);
            }
            else if (matchResult.ResultCode == ResultCode.ServerBusyMatchingPaused)
            {
                await Popup("Match server busy", "The match server is super busy right now, please try again in a short minute 👍");
            }
            else if (matchResult.ResultCode == ResultCode.QueueMatchingUnavailable)
            {
                await Popup("Matching unavailable", "Matching is currently unavailable");
            }
            else if (matchResult.ResultCode == ResultCode.QueueDivisionEntryHasErrors)
            {
                await Popup("Team error", "Please contact support and provide error code QueueDivisionEntryHasErrors");
            }
            else if (matchResult.ResultCode == ResultCode.QueueRecentlyMatchedAndMustWait)
            {
                await Popup("Recently matched", "The matching system recently tried to arrange a game for you." + Environment.NewLine + Environment.NewLine + "If you're not seeing that game, matching probably failed." + Environment.NewLine + Environment.NewLine + "Please try again in a few minutes!");
            }
            else if (matchResult.ResultCode == ResultCode.Tournament3RequestMatchPaused)
            {
                await Popup("Ongoing tournament", "Matching is temporarily paused as a round of tournament matches is currently playing. " + Environment.NewLine  + Environment.NewLine + "Matching should be available again in a minute.");
            }
            else if (matchResult.ResultCode == ResultCode.RequestMatchPausedBecauseMaintenanceSoon)
            {
                await Popup("Incoming maintenance", "Matching is temporarily paused as a short maintenance window is coming up. " + Environment.NewLine + Environment.NewLine + "Matching will be available again after the maintenance.");
            }
            else
            {
                await HandleError(matchResult);
            }
        }

        /// <summary>
        /// Runs when an opponent accepts the manager's friendly. It shows a notice, switches to
        /// this tab and requests the match. If the match was played, it saves the match and shows
        /// it no earlier than two seconds after the notice. Any other response changes nothing.
        /// </summary>
        public void OnSomeoneAcceptingMyFriendly()
        {
            Uif(async () =>
            {
                // DontClosePopupsBefore is set in local time (DateTime.Now), while the wait
                // deadline below uses UTC.
                Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(15);
                await Popup("Friendly", "Your friendly match is starting...");

                var waitUntilUtc = DateTime.UtcNow.AddSeconds(2);

                await App.Page.MatchTabFindMatch.NavigateTo();

                var response = await Api.RequestMatch();

                if (response.ResultCode == ResultCode.Success &&
                    response.MatchWasPlayed)
                {
                    Pref.LastMatchEvtIdxSeen = 0;

                    // Unlike HandleMatchRequestResult, this saves the match on the UI thread.
                    Toolkit.SaveLastMatchToDevice(response);

                    Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(1);
                    await DelayUntilUtc(waitUntilUtc);

                    await Toolkit.ShowMatchAsync(response, false, false, false);
                }
            });
        }

        /// <summary>
        /// After a tournament match, schedules an offer to watch its replay if one is available,
        /// otherwise refreshes club, tournament and player data right away.
        /// </summary>
        public async Task OnTournamentMatchPlayedAsync()
        {
            var refreshDataTasks = new List<Task>();
            var replayToOfferToWatch = await App.Toolkit.TryGetTournamentReplayToOfferToWatch();

            // True while any home page or the toolkit is missing. While it is true, the scheduled
            // offer cannot be shown.
            bool HomePagesNotReady() => App.Page.HomeTabOverview == null || App.Page.HomeTabFeats == null || App.Page.HomeTabLeague == null || App.Toolkit == null;

            // The offer may appear on the home tabs, on the tournament page or in the pub. On the
            // match tab it may appear only when no match is being sought, entered or shown.
            bool CanOfferReplayNow() => App.MainPage == App.Page.HomeTabContainer || App.Toolkit.IsOnTournamentPage || App.Toolkit.IsInPub ||
                (!Toolkit.IsLookingForMatch && !Toolkit.IsEnteringMatch && !Toolkit.IsShowingMatch &&
                App.MainPage == App.Page.MatchTabContainer);

            // In this branch the refresh calls are added to refreshDataTasks only inside the
            // scheduled callback, after the offer. The WhenAll below awaits only the tasks already
            // in the list when it runs.
            if (replayToOfferToWatch != null)
            {
                App.Scheduler.Schedule("OfferToViewTournamentMatch", async () =>
                {
                    // Home pages get one 10-second grace period, then the offer is dropped.
                    if (HomePagesNotReady())
                    {
                        await Task.Delay(10 * 1000);
                    }

                    if (HomePagesNotReady())
                    {
                        return;
                    }

                    // Polls every 300 ms for up to 15 minutes for a screen where the offer may
                    // appear. It stops if the home pages disappear or the window passes.
                    var offerUntilUtc = DateTime.UtcNow.AddMinutes(15);

                    while (DateTime.UtcNow < offerUntilUtc && !CanOfferReplayNow())
                    {
                        await Task.Delay(300);

                        if (HomePagesNotReady())
                        {
                            return;
                        }
                    }

                    if (DateTime.UtcNow >= offerUntilUtc)
                    {
                        return;
                    }

                    await OfferToWatchReplay(replayToOfferToWatch);

                    refreshDataTasks.AddMany(UpdateClubInfo(), App.PeriodicRefreshService.RunNow("TournamentInfoRefresh"), App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh"));
                }, DateTime.Now);
            }
            else
            {
                refreshDataTasks.AddMany(UpdateClubInfo(), App.PeriodicRefreshService.RunNow("TournamentInfoRefresh"), App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh"));
            }

            if (refreshDataTasks.Any()) await Task.WhenAll(refreshDataTasks);
        }

        /// <summary>
        /// Shows a tournament match either live or as a replay offer, and returns whether the match
        /// was opened. The match's played time is stored in Pref before anything is shown.
        /// </summary>
        public async Task<bool> OfferToWatchReplay(MatchReplay replay)
        {
            var watchedTournamentMatch = false;

            Pref.PlayedTimeUtcTicksOfLastTournamentMatchOfferedToDisplay = replay.MatchResultVm.PlayedTimeUtcTicks;
            // The opponent is whichever side the manager is not playing.
            var opponentName = replay.MatchResultVm.IsPlayingAtHome ? replay.MatchResultVm.AwayTeam : replay.MatchResultVm.HomeTeam;

            // A match played within 180 seconds of now, before or after, is shown as starting.
            // Played 2 minutes ago, it opens directly. Played 5 minutes ago, the manager is asked
            // first.
            if (Math.Abs(DateTime.Now.Subtract(Toolkit.ServerUtcTicksToLocalTime(replay.MatchResultVm.PlayedTimeUtcTicks)).TotalSeconds) < 180)
            {
                // The match view opens no earlier than 3 seconds after the notice appears.
                var waitUntilUtc = DateTime.UtcNow.AddSeconds(3);

                Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(15);
                await Popup("Tournament match", "Your match vs " + opponentName + " is starting!");

                Toolkit.SaveLastMatchToDevice(replay.MatchResultVm);
                Pref.LastMatchEvtIdxSeen = 0;

                await DelayUntilUtc(waitUntilUtc);
                await Toolkit.ShowMatchAsync(replay.MatchResultVm, false, true, false);

                watchedTournamentMatch = true;
            }
            else
            {
                var popup = StackVertical.Add(
                    BigHeaderLabel("Tournament match"),
                    Label("You participated in a tournament match!" + Environment.NewLine + "Would you like to watch the replay?").HorizCenter().TextHorizCenter(),
                    BigAir,
                     Label("Opponent:").HorizCenter(),
                     Label(opponentName, bold: true).HorizCenter(),
                     BigAir,

                    StackWithSeparatedItems(
                        StackHorizontal.HorizCenter().Add(
                                ElroFenLink("No thx", async () => {
                                    await Toolkit.CloseAllPopupsAsync(true);
                                }, true, false, 1000),
                                ElroFenLink("Yes!", async () => {
                                    // The flag is set on tap, before ShowMatchAsync, and is read
                                    // only after all popups have closed below.
                                    watchedTournamentMatch = true;
                                    Pref.LastMatchEvtIdxSeen = 0;
                                    await Toolkit.ShowMatchAsync(replay.MatchResultVm, true, true, false);
                                }, true, false, 1000)))
                );

                // The choice popup cannot be closed for the first 5 seconds, and this method waits
                // until every popup is gone before it returns.
                Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(5);
                await Popup(popup.ToPopup());
                await Toolkit.WaitUntilAllPopupsClosed();
            }

            return watchedTournamentMatch;
        }
    }
}
