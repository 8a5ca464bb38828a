/*
 * The page has a new manager pick half of a list of recruits. It fades in a welcome, waits for the
 * player list, sorts the players by position and then by Guid, and shows them two at a time with
 * skill bars; choosing one player keeps that player and discards the other. A loop in FadeStuffIn
 * rebuilds the view for each pair, then polls _isReadyForNextChoice, which the choose buttons and
 * the Prev/Next links set after moving playerIdx by two. Once the kept count equals half the
 * players, a finish button appears. FinishPlayerSelection asks for confirmation, ends the loop,
 * waits out server maintenance, submits the kept Guids and restarts the app once popups close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;
using static Sidelines.App.Domain.Styling;
using static Sidelines.Shared.SharedConsts;
using ElroFenLabel = Sidelines.App.Domain.Controls.ElroFenLabel;
using ElroFenLink = Sidelines.App.Domain.Controls.ElroFenLink;
using ElroFenNeoButton = Sidelines.App.Domain.Controls.ElroFenNeoButton;
using static System.Environment;
using Sidelines.App.Page.Base;

namespace Sidelines.App.Page
{
    public class TeamIntroductionPage : ElroFenContentPage
    {
        /// <summary>
        /// Hidden once its clickable span has been tapped, and again when selection is finalized.
        /// </summary>
        Label _hintLink;
        /// <summary>
        /// Ends the pair loop in FadeStuffIn; it is set only inside the finalize confirmation
        /// callback.
        /// </summary>
        bool _hasFinishedPlayerSelection;
        /// <summary>
        /// Reassigned on every loop pass along with _btnChooseRight; ChoosePlayerOverPlayerAsync
        /// disables both during a choice and enables them again afterwards.
        /// </summary>
        ElroFenNeoButton _btnChooseLeft;
        ElroFenNeoButton _btnChooseRight;
        ElroFenNeoButton _btnFinishPlayerSelection;
        StackLayout _stackPlayerSelection;
        /// <summary>
        /// Cleared at the start of each loop pass; the links and choose callbacks set it so the
        /// loop's 10 ms poll moves on to the next pair.
        /// </summary>
        bool _isReadyForNextChoice = true;
        /// <summary>
        /// In milliseconds; halved for the link animations and for the pause after a choice.
        /// </summary>
        int FadeTime = 500;
        /// <summary>
        /// A choice adds the chosen Guid here and removes it from _playersToDiscard, and does the
        /// reverse for the partner, so no Guid is in both sets.
        /// </summary>
        readonly HashSet<Guid> _playersToKeep = new HashSet<Guid>();
        readonly HashSet<Guid> _playersToDiscard = new HashSet<Guid>();

        public TeamIntroductionPage() : base(true, true)
        {
            // Each raise of OnNavigatedTo runs the whole build-and-select sequence.
            OnNavigatedTo += (sender, args) => { FadeStuffIn(); };
        }

        private void FadeStuffIn()
        {
            // The sequence is one async lambda, so each await below finishes its step before the
            // next starts.
            Uif(async () =>
            {
                await AddAndFadeIn(BigHeaderLabel("Team selection"));
                await AddAndFadeIn(Label("Welcome to Sidelines, " + ClubInfo?.ManagerName + "!").HorizCenter());
                await AddAndFadeIn(Label("These recruits are hoping to be part of your club!").HorizCenter().TextHorizCenter());
                await AddAndFadeIn(Label("Please select the players you want to keep.").HorizCenter().TextHorizCenter());

                Container.Add(BigAir);

                _hintLink = LabelFromSpans(
                    Span("Tip: "),
                    Span("Yellow text and icons").Color(LinkColor).MakeClickable(async () =>
                    {
                        await Popup("Nice!", "Click outside this box or hit your device's back button to close this box");

                        // Runs only after the popup's await returns, so the tip disappears once it
                        // has been read.
                        _hintLink.Hide();
                    }),
                    Span(" are clickable.")).HorizCenter().TextHorizCenter();
                await AddAndFadeIn(_hintLink);

                Container.Add(HugeAir.VertiEndExp());

                // Both links start hidden; each loop pass sets their visibility through ShowWhen.
                var lnkPrev = ElroFenLink("« Prev", null, true, false, FadeTime / 2).AirLeft().Hide();
                var lnkNext = ElroFenLink("Next »", null, true, false, FadeTime / 2).AirRight().Hide();

                // Rewritten on each pass with the position and the pair's number within that
                // position.
                var headerPlayerInRoleNumber = Label("").Cream();

                _stackPlayerSelection = StackVertical.Add(
                    Grid(GridLength.Star).AddRow().Add(0, 0, lnkPrev.HorizStart().VertiCenter(), 1, 2).Add(0, 0, WhiteHeaderLabel("Choose one").Cream().HorizCenter()).Add(0, 0, lnkNext.HorizEnd().VertiCenter(), 1, 2)
                        .AddRow().Add(1, 0, headerPlayerInRoleNumber.HorizCenter())
                );

                // Holds only the current pair; it is cleared, refilled, faded in and faded out on
                // every pass.
                var stackMegaGrid = StackVertical.Invisible();

                _stackPlayerSelection.Add(stackMegaGrid);

                // Stays hidden and disabled until the kept count reaches the target.
                _stackPlayerSelection.Add(_btnFinishPlayerSelection = Button("Finish player selection", FinishPlayerSelection, 1500).AirAbove().Disable().Hide());

                Container.Add(_stackPlayerSelection);

                // Both sets are emptied so that each new run of the sequence starts with no
                // choices.
                _playersToKeep.Clear();
                _playersToDiscard.Clear();
                int playerIdx = 0;

                // If WaitFor reports that no non-empty player list arrived, the user is told and
                // the app restarts instead of continuing without players.
                if (!await Toolkit.WaitFor(async () => (await BuildPlayerListCopyAsync()).HasItems(), "TeamIntro waiting for player list", 500, 12, true))
                {
                    await PopupError("Player list could not be retrieved. The app will restart and retry when this box is closed.");
                    await Toolkit.WaitUntilAllPopupsClosed();
                    await Toolkit.RestartApplicationAsync();

                    return;
                }

                // Pairs are consecutive entries (0,1), (2,3) and so on, so this sort groups the
                // pairs by position in PositionId order and keeps their order stable between runs.
                var players = Data.PlayerList.Players.OrEmpty().OrderBy(p => p.PositionId).ThenBy(p => p.Guid).ToList();
                // One player is kept per pair. For example, 22 players give 11 to keep, and 4
                // goalkeepers give 2 goalkeeper pairs.
                var numPlayersToSelectInTotal = players.Count / 2;
                var numGoalkeepersToSelect = players.Count(p => p.PositionId == Position.Goalkeeper) / 2;
                var numDefendersToSelect = players.Count(p => p.PositionId == Position.Defender) / 2;
                var numMidfieldersToSelect = players.Count(p => p.PositionId == Position.Midfielder) / 2;
                var numAttackersToSelect = players.Count(p => p.PositionId == Position.Attacker) / 2;

                lnkPrev.MakeClickable(() =>
                {
                    // Steps back one pair but never below index 0.
                    playerIdx = Math.Max(0, playerIdx - 2);
                    _isReadyForNextChoice = true;
                });

                lnkNext.MakeClickable(() =>
                {
                    // Clamps to players.Count - 2, which is the left index of the last pair. With
                    // 20 players, index 18 stays at 18.
                    playerIdx = Math.Min(players.Count - 2, playerIdx + 2);
                    _isReadyForNextChoice = true;
                });

                // Skill ids indexed into each player's Skills, listed in display order.
                var skillIdsToDisplay = new[] { 2, 1, 3, 4, 5, 7, 6 };

                while (!_hasFinishedPlayerSelection)
                {
                    _isReadyForNextChoice = false;
                    // The number of pairs before the current one; the Next link's visibility
                    // compares the kept count against it.
                    var processedPlayers = (int)(playerIdx / 2.0);
                    // Read before this pass waits, so the finish button appears on the pass after
                    // the advance that completed the selection.
                    var hasSelectedEnoughPlayers = _playersToKeep.Count == numPlayersToSelectInTotal;
                    var playerLeft = players[playerIdx];
                    var playerRight = players[playerIdx + 1];

                    var grid = Grid(GridLength.Star, GridLength.Auto, GridLength.Star).SomeRowSpacing().AddRow().AddToAllCells(OrangeHeaderLabel(playerLeft.FullName)).AddToAllCells(OrangeHeaderLabel(playerRight.FullName).HorizEnd())
                        .AddRow().AddToAllCells(Label(Position.PositionName(playerLeft.PositionId))).AddToAllCells(Label(Position.PositionName(playerRight.PositionId)).HorizEnd()).AddAirRow(15);
                    const int MinBarHeight = 23;
                    const int BarHeight = 2;
                    var barWidthWhole = Toolkit.WidthAsPercent(32);
                    // Each player's bars are scaled against that player's own highest displayed
                    // skill, so the top skill always fills the whole bar.
                    var maxSkillFactorLeft = skillIdsToDisplay.Select(x => playerLeft.Skills[x]).Max();
                    var maxSkillFactorRight = skillIdsToDisplay.Select(x => playerRight.Skills[x]).Max();

                    foreach (var skillId in skillIdsToDisplay)
                    {
                        var skillVal1 = playerLeft.Skills[skillId];
                        var skillVal2 = playerRight.Skills[skillId];
                        var skillValStr1 = skillVal1.ToString();
                        var skillValStr2 = skillVal2.ToString();
                        var minFillFactor = 0.24;
                        // The fill ratio is floored at 0.24. With a maximum of 80, a skill of 30
                        // gives 0.375, while a skill of 10 gives 0.125, which is raised to 0.24;
                        // the bar width is then barWidthWhole times the ratio.
                        var fillFactor1 = Math.Max(minFillFactor, skillVal1 * 1.0 / maxSkillFactorLeft);
                        var fillFactor2 = Math.Max(minFillFactor, skillVal2 * 1.0 / maxSkillFactorRight);
                        var barWidth1 = barWidthWhole * fillFactor1;
                        var barWidth2 = barWidthWhole * fillFactor2;

                        // Each row stacks an orange fill and the value label over a gray
                        // full-width track in one cell, puts the skill link in the middle column,
                        // and mirrors the left side on the right with HorizEnd.
                        grid.AddRow().Add(Box(ColorDarkerGray, barWidthWhole, MinBarHeight, BarHeight).HorizStart()).AddToPrevCell(Box(ColorOrange, barWidth1, MinBarHeight, BarHeight).HorizStart()).AddToPrevCell(BlackLabel(skillValStr1, true).AirLeftSmall().VertiCenter()).Add(PlayerViewBuilder.BuildSkillLink(skillId, false, true).FontSize(13).HorizCenter())
                            .Add(Box(ColorDarkerGray, barWidthWhole, MinBarHeight, BarHeight).HorizEnd()).AddToPrevCell(Box(ColorOrange, barWidth2, MinBarHeight, BarHeight).HorizEnd()).AddToPrevCell(BlackLabel(skillValStr2, true).HorizEnd().AirRightSmall().VertiCenter());
                    }

                    grid.AddAirRow(20);

                    // Both choose callbacks advance the same way as Next and use the same clamp.
                    grid.AddRow().Add(_btnChooseLeft = Button("Choose", async () => await ChoosePlayerOverPlayerAsync(playerLeft, playerRight, _btnChooseLeft, _btnChooseRight, () =>
                    {
                        playerIdx = Math.Min(players.Count - 2, playerIdx + 2);
                        _isReadyForNextChoice = true;
                    }), 300)).Add(Placeholder).Add(_btnChooseRight = Button("Choose", async () => await ChoosePlayerOverPlayerAsync(playerRight, playerLeft, _btnChooseRight, _btnChooseLeft, () =>
                    {
                        playerIdx = Math.Min(players.Count - 2, playerIdx + 2);
                        _isReadyForNextChoice = true;
                    }
                    ), 300));

                    // Restores the pair's earlier choice on revisit; if the player is in neither
                    // set, the button keeps the look Button gave it.
                    if (_playersToKeep.Contains(playerLeft.Guid))
                    {
                        _btnChooseLeft.SetTextColor(DimmedColorGreen);
                        _btnChooseLeft.Text = "Chosen";
                    }
                    else if (_playersToDiscard.Contains(playerLeft.Guid))
                    {
                        _btnChooseLeft.SetTextColor(LinkColor);
                        _btnChooseLeft.Text = "Choose";
                    }

                    if (_playersToKeep.Contains(playerRight.Guid))
                    {
                        _btnChooseRight.SetTextColor(DimmedColorGreen);
                        _btnChooseRight.Text = "Chosen";
                    }
                    else if (_playersToDiscard.Contains(playerRight.Guid))
                    {
                        _btnChooseRight.SetTextColor(LinkColor);
                        _btnChooseRight.Text = "Choose";
                    }

                    stackMegaGrid.Clear().Add(grid.ToSmoothFrame().AirAboveBig());
                    // Prev shows from the second pair onward. Next shows only when this is not the
                    // last pair and the kept count exceeds the pairs already passed. At playerIdx
                    // 4, processedPlayers is 2, so Next needs 3 kept.
                    lnkPrev.ShowWhen(playerIdx > 1);
                    lnkNext.ShowWhen(playerIdx < players.Count - 2 && _playersToKeep.Count > processedPlayers);
                    // Picks the target count for the left player's position; any PositionId other
                    // than the first three uses the attacker count.
                    var numThisPositionIdToSelectInTotal = playerLeft.PositionId == Position.Goalkeeper ? numGoalkeepersToSelect : (playerLeft.PositionId == Position.Defender ? numDefendersToSelect : (playerLeft.PositionId == Position.Midfielder ? numMidfieldersToSelect : numAttackersToSelect));
                    // The 1-based pair number is reduced by the pair counts of earlier positions.
                    // With 2 goalkeeper pairs, playerIdx 6 is pair 4, and a defender there shows
                    // "Defender 2 of" the defender count.
                    var playerNumber = 1 + playerIdx / 2;

                    if (playerLeft.PositionId > Position.Goalkeeper)
                    {
                        playerNumber -= numGoalkeepersToSelect;
                    }

                    if (playerLeft.PositionId > Position.Defender)
                    {
                        playerNumber -= numDefendersToSelect;
                    }

                    if (playerLeft.PositionId > Position.Midfielder)
                    {
                        playerNumber -= numMidfieldersToSelect;
                    }

                    headerPlayerInRoleNumber.Text = $"{Position.PositionName(playerLeft.PositionId)} {playerNumber} of {numThisPositionIdToSelectInTotal}";

                    await stackMegaGrid.FadeIn(2);

                    // The IsVisible check makes this block run only once. Invisible() followed by
                    // Show() puts the button in the layout while still transparent, so FadeIn can
                    // animate it.
                    if (hasSelectedEnoughPlayers && !_btnFinishPlayerSelection.IsVisible)
                    {
                        _btnFinishPlayerSelection.Invisible().Show();
                        await _btnFinishPlayerSelection.FadeIn();
                        _btnFinishPlayerSelection.Enable();

                        await ScrollToEnd();
                    }

                    // Returns when a link or choose callback sets the flag, or when finalizing
                    // sets _hasFinishedPlayerSelection.
                    while (!_isReadyForNextChoice && !_hasFinishedPlayerSelection)
                    {
                        await Task.Delay(10);
                    }

                    // After the fade-out, the outer condition is checked again, so a finished
                    // selection exits here.
                    await stackMegaGrid.FadeOut(2);
                }
            });
        }

        private void FinishPlayerSelection()
        {
            Uif(async () =>
            {
                // Everything in this callback runs only after "Yes" is confirmed.
                await PopupConfirmationAsync("Finalize team selection?", "You'll keep your chosen players." + NewLine + "The rest will be sent home.", async () =>
                {
                    _hintLink.Hide();
                    _stackPlayerSelection.Hide();

                    // The running loop sees this flag in its inner poll, fades out and exits.
                    _hasFinishedPlayerSelection = true;

                    await SpinnerStartAsync("Contacting game server...");

                    // Repeats once per second while IsMaintenance is true. An exception is
                    // swallowed, followed by a 1 s wait, and the loop condition then uses whatever
                    // IsMaintenance value was last held.
                    do
                    {
                        try
                        {
                            await Data.UpdateIsMaintenance();

                            if (Data.IsMaintenance)
                            {
                                await SpinnerStartAsync("Server maintenance just about to complete...");
                                await Task.Delay(1000);
                            }
                        }
                        catch
                        {
                            await Task.Delay(1000);
                        }
                    } while (Data.IsMaintenance);

                    await SpinnerStopAsync();
                    // Set before the finalize spinner; it is cleared only in the success branch
                    // below.
                    Toolkit.ShouldKeepSpinning = true;
                    await SpinnerStartAsync("Finalizing club setup...");
                    // Only the kept Guids are sent; the discard set never leaves the page.
                    var result = await Api.ChooseStartingPlayers(_playersToKeep);

                    // Each known failure code shows its own popup. Any other code is treated as
                    // success and passed to ContinueWithAsync. Every branch then waits for popups
                    // to close and restarts the app.
                    if (result.ResultCode == Sidelines.Shared.ResultCode.ChooseStartingTeamPleaseRetry)
                    {
                        await PopupError("Processing failed at the server for no good reason, please retry");
                    }
                    else if (result.ResultCode == Sidelines.Shared.ResultCode.ChooseStartingTeamIncorrectPlayerCount)
                    {
                        await PopupError("Incorrect number of players kept, please retry");
                    }
                    else if (result.ResultCode == Sidelines.Shared.ResultCode.ChooseStartingTeamNonOwnedPlayerGuidProvided)
                    {
                        await PopupError("The submitted data looks invalid, please retry");
                    }
                    else if (result.ResultCode == Sidelines.Shared.ResultCode.ChooseStartingTeamInvalidBaseTeam)
                    {
                        await PopupError("Your team was not in the expected state. Please contact support@game-studio.example with error code ChooseStartingTeamInvalidBaseTeam.");
                    }
                    else if (result.ResultCode == Sidelines.Shared.ResultCode.ChooseStartingTeamAlreadyPerformed)
                    {
                        await Popup("Out of sync", "Your starting team is already set. Restarting the app should give you up-to-date info and resolve this issue.");
                    }
                    else
                    {
                        Toolkit.ShouldKeepSpinning = false;
                        await SpinnerStopAsync();

                        await ContinueWithAsync(result, true);
                    }

                    await Toolkit.WaitUntilAllPopupsClosed();
                    await Toolkit.RestartApplicationAsync();
                }, "Yes", "Cancel", true, true);
            });
        }

        /// <summary>
        /// Disables both current buttons, records the choice, relabels both buttons, pauses
        /// FadeTime / 2 (250 ms by default), runs the advance callback and then enables the buttons
        /// again.
        /// </summary>
        private async Task ChoosePlayerOverPlayerAsync(PlayerVm playerToKeep, PlayerVm playerToDiscard, ElroFenNeoButton btnForPlayerToKeep, ElroFenNeoButton btnForPlayerToDiscard, Action showNextPlayerAction)
        {
            _btnChooseLeft.Disable();
            _btnChooseRight.Disable();
            await ScrollToEnd();

            // Moving each Guid out of the opposite set lets a pair revisited through Prev be
            // decided the other way without leaving stale entries.
            if (!_playersToKeep.Contains(playerToKeep.Guid))
            {
                _playersToKeep.Add(playerToKeep.Guid);
            }

            _playersToDiscard.Remove(playerToKeep.Guid);

            if (!_playersToDiscard.Contains(playerToDiscard.Guid))
            {
                _playersToDiscard.Add(playerToDiscard.Guid);
            }

            _playersToKeep.Remove(playerToDiscard.Guid);
            btnForPlayerToKeep.SetTextColor(DimmedColorGreen);
            btnForPlayerToKeep.Text = "Chosen";
            btnForPlayerToDiscard.Text = "Will discard";
            btnForPlayerToDiscard.SetTextColor(DimmedColorRed);

            await Task.Delay(FadeTime / 2);

            showNextPlayerAction();

            _btnChooseLeft.Enable();
            _btnChooseRight.Enable();
        }

        private async Task AddAndFadeIn(View view)
        {
            // The view is added almost fully transparent, and FadeIn then raises its opacity once
            // it is in Container.
            view.Opacity = 0.001;
            Container.Add(view);

            await view.FadeIn();
        }
    }
}
