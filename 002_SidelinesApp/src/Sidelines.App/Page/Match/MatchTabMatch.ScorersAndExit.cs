/*
 * Shows match moments on the match screen and handles leaving it. It pops up yellow-card notices
 * and builds coloured commentary text. It opens a player's card when a name or shirt is tapped,
 * keeps each team's scorer list, and flashes the goal frame. On exit it saves post-match data and
 * navigates away. The methods share the page's `_match`, `_playerListCopy` and frame fields.
 * Scorer lists work in a fixed order: `AddScorer` appends a `ScoreRecord` and then rebuilds the
 * whole team stack through `RefreshScorerStack`, so a team's earlier goals are always redrawn
 * along with the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Page.Match
{
    public partial class MatchTabMatch : ElroFenContentPage
    {
        /// <summary>
        /// Builds a two-column grid and pops it up in the centre. The first row holds the minute as
        /// "N'" spanning both cells. The second row holds a solid icon label, narrowed to 0.8 width
        /// and coloured with the link colour, followed by the player name in the given team colour.
        /// </summary>
        private void ShowYellowCard(string name, int minute, Color color, bool isFastForward)
        {
            ElroFenGrid elroFenGrid = XamarinElementExtensions.Add(XamarinElementExtensions.Add(XamarinElementExtensions.AddRow(XamarinElementExtensions.AddToAllCells(XamarinElementExtensions.AddRow(Grid(GridLength.Auto, GridLength.Auto)), WhiteHeaderLabel(string.Format("{0}'", minute)).HorizCenter<Label>())), FluentExt.VertiCenter<Label>(FluentExt.MarginTop<Label>(FluentExt.LinkColor<Label>(FluentExt.ScaleX<Label>(FluentExt.Smaller<Label>(FluentExt.FaSolid<Label>(WhiteHeaderLabel("square-full"))), 0.8)), 1d)).AirRightSmall<Label>()), FluentExt.Color<Label>(HeaderLabel(name), color).VertiCenter<Label>());
            ShowPopInCenter(elroFenGrid, isFastForward, 1);
        }

        /// <summary>
        /// Splits the template on single spaces. A word containing "XX" or "YY" becomes its own
        /// span, with the placeholder replaced by the name and coloured home or away. Other words
        /// collect into one white run, which is written out before the next placeholder span or at
        /// the end. Example: "XX passes to YY" gives "Ann" (home), " passes to" (white) and " Bob"
        /// (away). A word containing both placeholders takes only the XX branch, and empty words
        /// from doubled spaces are dropped.
        /// </summary>
        private List<Span> BuildTextFromSpans(string rawText, string xxName, string yyName, bool isXxHome, bool isYyHome)
        {
            List<Span> spans = new List<Span>();
            // Every span after the first gets a leading space, so words stay separated across span
            // boundaries while the first span starts flush.
            void AddSpan(string text, Color color)
            {
                if (text == null)
                    return;
                if (spans.Any<Span>())
                {
                    spans.Add(FluentExt.Color(Span(" " + text, false, 0.0), color));
                }
                else
                {
                    spans.Add(FluentExt.Color(Span(text), color));
                }
            }

            string str = string.Empty;
            foreach (string text in rawText.Split(' '))
            {
                if (text != null)
                {
                    if (text.Contains("XX"))
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            AddSpan(str, Styling.ColorWhite);
                            str = string.Empty;
                        }

                        AddSpan(text.ReplaceSafe("XX", xxName), isXxHome ? _homeColor : _awayColor);
                    }
                    else if (text.Contains("YY"))
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            AddSpan(str, Styling.ColorWhite);
                            str = string.Empty;
                        }

                        AddSpan(text.ReplaceSafe("YY", yyName), isYyHome ? _homeColor : _awayColor);
                    }
                    else if (!string.IsNullOrEmpty(text))
                    {
                        if (!string.IsNullOrEmpty(str))
                            str += " ";
                        str += text;
                    }
                }
            }

            if (!string.IsNullOrEmpty(str))
            {
                AddSpan(str, Styling.ColorWhite);
            }

            return spans;
        }

        /// <summary>
        /// The shirt-to-player lookup needs `_dmPos` to be initialized. If waiting for it does not
        /// succeed, the tap is ignored; otherwise the call moves on to the Guid overload.
        /// </summary>
        private async void OnPlayerClickedAsync(byte shirt, bool isHome)
        {
            if (!await Toolkit.WaitFor(() => _dmPos.IsInitialized, "DmPos to init so can get player by shirt"))
                return;
            Guid playerByShirt = _dmPos.GetPlayerGuidByShirt(shirt, isHome);
            OnPlayerClickedAsync(playerByShirt);
        }

        private async void OnPlayerClickedAsync(Guid playerGuid)
        {
            // Without a match, a squad copy or a valid guid there is nothing to look up or offset,
            // so the tap does nothing.
            if (_match == null || _playerListCopy.NoItems() || playerGuid.NotValid())
                return;
            PlayerVm playerData = await GetOrLoadPlayerDataOrShowErrorAsync(playerGuid);
            if (playerData == null) return;
            StatOffsets statOffsets = null;
            // True when the tapped player belongs to the user's own squad copy. It selects the
            // offsets, the normalized rating and the own-player layout below.
            bool flag = _playerListCopy.Any<PlayerVm>(p => p.Guid == playerGuid);
            // Subtracts this match's contributions so the card shows stats as they were before the
            // match. Example: a player who scored twice and conceded nothing gets NumGames -1,
            // NumGoals -2 and NumCleanSheets -1. A player who conceded any shots gets a
            // clean-sheet offset of 0, because the match did not count as a clean sheet.
            if (_shouldOffsetOwnStats && flag)
            {
                int num1 = _match.ScorerGuids.Count<Guid>(g => g == playerGuid);
                int num2 = _match.AssisterGuids.Count<Guid>(g => g == playerGuid);
                int num3 = _match.ShotStoppedGuids.Count<Guid>(g => g == playerGuid);
                int num4 = _match.ShotConcededGuids.Count<Guid>(g => g == playerGuid);
                int num5 = num4 == 0 ? -1 : 0;
                statOffsets = new StatOffsets()
                {
                    NumGames = -1,
                    NumGoals = -num1,
                    NumAssists = -num2,
                    NumShotsStopped = -num3,
                    NumShotsConceded = -num4,
                    NumCleanSheets = (num5)
                };
            }

            // A normalized rating is computed only for own players in weekly matches that are not
            // replays; every other case passes -1.
            double num6 = !_match.IsWeekly || _isReplay || !flag ? -1.0 : FormulaService.CalculateNormalizationMpInWeeklyForPlayerRating(playerData.Rating);
            bool showDivAndLeaguePos = _match.IsWeekly && !flag;
            await Popup(await PlayerViewBuilder.BuildAsync(playerData, flag, includeGamesGoalsTransferStats: false, statOffsets: statOffsets, normalizedMp: num6));
        }

        /// <summary>
        /// Ignores events that are neither home nor away goals. For a home goal, the scorer is
        /// whichever of Player1 or Player2 is flagged home. For an away goal, Player1 is taken when
        /// Player2 is home, otherwise Player2.
        /// </summary>
        private void AddScorer(List<ScoreRecord> scorerRecordsForTeam, List<StackLayout> injuryStackListForTeam, StackLayout stackGoalsForTeam, MatchEventVm matchEvent)
        {
            Guid playerGuid;
            if (matchEvent.IsHomeGoal)
            {
                playerGuid = matchEvent.IsPlayer1Home ? matchEvent.Player1Guid : matchEvent.Player2Guid;
            }
            else
            {
                if (!matchEvent.IsAwayGoal)
                    return;
                playerGuid = matchEvent.IsPlayer2Home ? matchEvent.Player1Guid : matchEvent.Player2Guid;
            }
            // The click action captures this scorer's guid, so each label opens its own player. A
            // missing name shows as "??".
            ScoreRecord scoreRecord = new ScoreRecord()
            {
                PlayerGuid = playerGuid,
                Minute = matchEvent.Minute,
                ScorerName = GetPlayerName(playerGuid).DefaultTo("??"),
                ClickAction = () => OnPlayerClickedAsync(playerGuid),
                IsAwayGoal = matchEvent.IsAwayGoal,
                IsPenalty = matchEvent.IsPenaltyGoal
            };
            scorerRecordsForTeam.Add(scoreRecord);
            RefreshScorerStack(scorerRecordsForTeam, injuryStackListForTeam, stackGoalsForTeam);
        }

        /// <summary>
        /// Builds a brand-new stack on every call rather than editing the old one. When shortening
        /// is on and scorers plus injury entries exceed 3, each player appears once. A player with
        /// several goals shows "xN name"; a single goal still shows its minute. Example: goals by
        /// A, B and A plus one injury make 4 entries, so the stack shows "x2 A" and "B 'minute'".
        /// </summary>
        private void RefreshScorerStack(List<ScoreRecord> scorerRecordsForTeam, List<StackLayout> injuryStackListForTeam, StackLayout stackGoalsForTeam, bool shouldShortenLongScorerLists = true)
        {
            StackLayout newStack = FluentExt.VertiCenter<StackLayout>(StackVertical);
            HashSet<Guid> groupedScorerGuids = new HashSet<Guid>();
            bool flag = shouldShortenLongScorerLists && scorerRecordsForTeam.Count + injuryStackListForTeam.Count > 3;
            foreach (var record in scorerRecordsForTeam)
            {
                Label newScorerLabel;
                if (flag)
                {
                    if (!groupedScorerGuids.Contains(record.PlayerGuid))
                    {
                        groupedScorerGuids.Add(record.PlayerGuid);
                        int num = scorerRecordsForTeam.Count<ScoreRecord>(x => x.PlayerGuid == record.PlayerGuid);
                        newScorerLabel = num > 1 ? CreateScorerLabelWithScoreCount(num, record) : CreateScorerLabelWithMinute(record);
                    }
                    else
                        continue;
                }
                else
                {
                    newScorerLabel = CreateScorerLabelWithMinute(record);
                }

                newScorerLabel.MakeClickable(record.ClickAction);
                // Away goals are aligned to the end so they sit on the away side.
                if (record.IsAwayGoal)
                    FluentExt.HorizEnd(newScorerLabel);
                newStack.Add(newScorerLabel);
            }

            // Injury stacks are appended after the scorers, and the finished stack replaces the
            // team's goal area inside `Uif`.
            Uif((() =>
            {
                foreach (var injuryStack in injuryStackListForTeam)
                    newStack.Add(injuryStack);
                stackGoalsForTeam.SetContent(newStack);
            }));
        }

        /// <summary>
        /// The leading character is a non-breaking space, so the count stays attached to the name
        /// when the text wraps.
        /// </summary>
        private Label CreateScorerLabelWithScoreCount(int scoreCount, ScoreRecord record) => LabelFromSpans(Span(string.Format("\u00A0x{0} ", scoreCount)), FluentExt.Color(Span(record.ScorerName), Styling.LinkColor));

        /// <summary>
        /// The label reads as the minute with an apostrophe, then "p " in very light grey for a
        /// penalty or a plain space, then the name in the link colour.
        /// </summary>
        private Label CreateScorerLabelWithMinute(ScoreRecord record) => LabelFromSpans(Span(record.Minute.Width(2) + "'"), record.IsPenalty ? FluentExt.Color(Span("p "), Styling.ColorVeryLightGray) : Span(" "), FluentExt.Color(Span(record.ScorerName), Styling.LinkColor));

        /// <summary>
        /// Swaps the last-event frame for the goal frame. If the goal frame is currently shorter
        /// than either text label, a larger height is requested so the swap does not shrink the
        /// layout. The flash loop runs 40 ticks of 40 ms (about 1.6 s), or 20 ticks (about 0.8 s)
        /// in fast-forward. On each tick it can vibrate and alternates opacity between 0.5 and 1.0.
        /// Without fast-forward, the frame then holds for 1000 ms, or 500 ms at premium max speed,
        /// before the last-event frame returns.
        /// </summary>
        private async Task FlashGoalFrameAsync(Color color, bool isFastForward)
        {
            _frameLastEvent.Hide();
            if ((double)_frameGoal.Height < (double)_lblLongestText.Height)
                _frameGoal.HeightRequest = _lblLongestText.Height;
            if ((double)_frameGoal.Height < (double)_lblLastEvent.Height)
                _frameGoal.HeightRequest = _lblLastEvent.Height;
            _frameGoal.BgColor(color);
            _frameGoal.Show();
            bool enableGoalFlashing = !Pref.DisableGoalFlashing;
            for (int i = 0; i < (isFastForward ? 20 : 40); ++i)
            {
                if (_enableGoalVibration)
                    Toolkit.VibrateSuperShort();
                if (enableGoalFlashing)
                    _frameGoal.Opacity = 0.5 + (0.5 * (i % 2));
                await Task.Delay(40);
            }

            if (!isFastForward)
                await Task.Delay(_isPremiumMaxSpeed ? 500 : 1000);
            _frameGoal.Hide();
            _frameLastEvent.Show();
        }

        /// <summary>
        /// Without a match there is no state to save or clear, so the method only returns to the
        /// home overview.
        /// </summary>
        private async Task ExitMatchScreen()
        {
            bool shouldGoToMatchReportAfter = false;
            if (_match == null)
            {
                await App.Page.HomeTabOverview.NavigateTo(true, true);
                return;
            }

            Toolkit.IsShowingMatch = false;
            Pref.LastMatchEvtIdxSeen = 0;
            if (Pref.TutorialPlayAMatch)
            {
                Pref.TutorialPlayAMatch = false;
                Data?.NotifyTutorialFlagsChanged();
            }

            // For the user's own live competitive match, the recent-transfers widget is switched
            // off once the club has played exactly 20 games.
            if (!Pref.HideRecentTransfersWidget && !_isReplay && !_isSpectating)
            {
                MatchResultVm match = _match;
                if (match != null && !match.IsFriendly && !match.IsTournamentMatch && ClubInfo?.NumGamesPlayed == 20)
                    Pref.HideRecentTransfersWidget = true;
            }

            shouldGoToMatchReportAfter = false;
            // Applies only to the user's own live match with performance data. The performance
            // list and skill increases are cloned on a background thread, and rating history is
            // recorded unless this is a weekly challenge. The match report is then prepared from
            // the clones. An empty result stands in when there are no skill-increase entries.
            if (!_isReplay && !_isSpectating && _match?.PlayerPerformanceVm != null && _match.PlayerPerformanceVm.HasItems())
            {
                List<PlayerPerformanceVm> performanceList = null;
                SkillIncreaseResultVm increaseResult = null;
                shouldGoToMatchReportAfter = true;
                await Task.Run((() =>
                {
                    performanceList = JsonTools.Clone(_match.PlayerPerformanceVm);
                    SkillIncreaseResultVm skillIncreases = _match.SkillIncreases;
                    if (skillIncreases?.SkillIncreaseInfoForPlayerList?.HasItems() != true)
                    {
                        increaseResult = new SkillIncreaseResultVm();
                    }
                    else
                    {
                        increaseResult = JsonTools.Clone(_match.SkillIncreases);
                    }

                    if (!_isWeeklyChallengeMatch)
                    {
                        string opponentName = _match.IsPlayingAtHome ? _match.AwayTeam : _match.HomeTeam;
                        Toolkit.AddPlayerMatchRatingHistory(_match.MatchId, _match.PlayedTimeUtcTicks, opponentName, performanceList, _playerListCopy);
                    }
                }));
                if (increaseResult != null && performanceList.HasItems())
                {
                    await App.Page.MatchTabReport.ShowMatchReportAsync(increaseResult, performanceList, _match);
                }
            }

            // Replays keep the spinner running while navigating away. Spectated matches refresh
            // club info and return to the pub, shared tournament-final replays go home, and other
            // replays go to the match history.
            if (_isReplay)
            {
                Toolkit.ShouldKeepSpinning = true;
                await SpinnerStartAsync("Turning off...");
                if (_isSpectating)
                {
                    await Data.UpdateClubInfo();
                    await App.Page.Pub.NavigateTo(true, true);
                }
                else if (_isSharedTournamentFinalReplay)
                {
                    await App.Page.HomeTabOverview.NavigateTo(true, true);
                }
                else
                {
                    await App.Page.MatchTabHistory.NavigateTo(true, true);
                }

                Toolkit.ShouldKeepSpinning = false;
                await SpinnerStopAsync();
            }
            else
            {
                // A live match is finished, so its saved copy is deleted from the device and
                // cleared. The final UI steps run on the main thread: screen keep-on is turned
                // off, `TapDivision` is awaited, and then the report page (when performance data
                // existed) or the history page is opened, created first if it does not exist yet.
                Toolkit.DeleteLastMatchFromDevice();
                Toolkit.LastMatch = null;
                await MainThread.InvokeOnMainThreadAsync((async () =>
                {
                    DeviceDisplay.KeepScreenOn = false;
                    await TapDivision();
                    if (shouldGoToMatchReportAfter)
                    {
                        App.Page.MatchTabReport ??= new MatchTabReport();
                        await App.Page.MatchTabReport.NavigateTo(false, true);
                    }
                    else
                    {
                        App.Page.MatchTabHistory ??= new MatchTabHistory();
                        await App.Page.MatchTabHistory.NavigateTo(false, true);
                    }
                }));
            }
        }

        /// <summary>
        /// One entry per goal. `PlayerGuid` lets `RefreshScorerStack` group repeated scorers, and
        /// `ClickAction` opens that player's card.
        /// </summary>
        private class ScoreRecord
        {
            public int Minute { get; set; }

            public string ScorerName { get; set; }

            public Action ClickAction { get; set; }

            public bool IsAwayGoal { get; set; }

            public bool IsPenalty { get; set; }

            public Guid PlayerGuid { get; set; }
        }
    }
}
