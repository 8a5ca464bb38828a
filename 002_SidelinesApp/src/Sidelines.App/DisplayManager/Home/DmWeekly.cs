/*
 * Turns the weekly challenge data held on Data into bindable properties for the home screen:
 * opponent name, playstyle and formation, a countdown, per-match results, scores, the play button
 * and top-score visibility. The constructor subscribes to Data.OnWeeklyChallengeChanged, which
 * drives OnUpdatedWeeklyInfo, and Cleanup removes that subscription. One AsyncLock is shared by
 * the refresh, the two public timer updates and playing a match, so those never run at the same
 * time. The refresh picks the play button's text and command from the entry's try number and its
 * count of matches with results, and OnPlayButtonClicked executes whichever command it picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using Sidelines.ViewModels;
using Nito.AsyncEx;
using Sidelines.Shared;
using static Sidelines.Shared.SharedConsts;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Home
{
    /// <summary>
    /// Every public property setter goes through SetProperty with its own name, so bound views are
    /// told about each change; the private fields hold the values.
    /// </summary>
    public class DmWeekly : DmBase
    {
        private string _inspirationHeader;

        private short _myInspiration;
        private short _currentTryNum;

        private bool _isHighScoreHidden;
        private bool _shouldShowHighScoreHeader;
        private bool _shouldShowHighScoreBody;
        private string _highScoreHeader;
        private bool _isHighScoreRevealed;
        private string _highScoreRevealEtaText;

        private bool _canClickPlayButton;
        private ICommand _playButtonCommand;
        private string _playButtonText;

        private bool _shouldShowIndividualResults;
        private string _individualResultsText;
        private string _bestScoreText;
        private string _pendingScoreText;

        private string _challengeTimeLeftHeader;
        private string _challengeTimeLeftText;
        private string _nameNormalizedAiManagerName;
        private string _nameNormalizedAiTeamName;

        /// <summary>
        /// Last challenge info seen by a refresh; the countdown and high-score helpers read it and
        /// show "n/a" or do nothing while it is null.
        /// </summary>
        private WeeklyChallengeInfoVm _infoVm;
        private WeeklyChallengeHighScoreVm _highScore;

        /// <summary>
        /// Held by the refresh, both public timer updates and CmdPlayNextMatch; the NoLock helpers
        /// expect the caller to hold it already.
        /// </summary>
        private readonly AsyncLock _asyncLockPlayMatchAndRevealState = new AsyncLock();

        private string _aiManagerCombinedPlaystyleText;
        private string _aiFormationText;
        /// <summary>
        /// Replaced with a new list on each refresh rather than changed in place, and neither this
        /// nor AiFormationId goes through SetProperty.
        /// </summary>
        public List<PlayerVm> AiLineUpPlayers { get; private set; } = new List<PlayerVm>();
        public int AiFormationId { get; private set; }

        /// <summary>
        /// Subscribes for the lifetime of the instance; Cleanup must be called to detach the
        /// handler again.
        /// </summary>
        public DmWeekly()
        {
            Data.OnWeeklyChallengeChanged += DataOnOnWeeklyChallengeChanged;
        }

        private void DataOnOnWeeklyChallengeChanged(object sender, EventArgs e)
        {
            OnUpdatedWeeklyInfo();
        }

        /// <summary>
        /// Detaches the handler added in the constructor and returns this same instance typed as
        /// IDisposable.
        /// </summary>
        public IDisposable Cleanup()
        {
            Data.OnWeeklyChallengeChanged -= DataOnOnWeeklyChallengeChanged;
            return this;
        }

        /// <summary>
        /// Runs on every challenge change and waits for the lock, so it cannot rebuild state while
        /// a match is being played. Without challenge info it returns and leaves every property as
        /// it was.
        /// </summary>
        private async void OnUpdatedWeeklyInfo()
        {
            using (await _asyncLockPlayMatchAndRevealState.LockAsync())
            {
                var weeklyChallenge = Data?.WeeklyChallenge;
                var weeklyChallengeInfo = weeklyChallenge?.Info;
                if (weeklyChallengeInfo == null)
                {
                    return;
                }

                // Stored first because the countdown and high-score helpers called at the end read
                // this field, not the local.
                _infoVm = weeklyChallengeInfo;

                // AI manager name and team
                NameNormalizedAiManagerName = weeklyChallengeInfo.AiManagerName.DefaultTo("Opponent");
                NameNormalizedAiTeamName = weeklyChallengeInfo.AiTeamName.DefaultTo("Team name");
                // Builds "def | mid | att" from the three playstyle descriptions.
                var aiManagerCombinedPlayStyle = Playstyle.FromId(weeklyChallengeInfo.AiDefPlaystyleId).Description
                                                 + " | " + Playstyle.FromId(weeklyChallengeInfo.AiMidPlaystyleId).Description
                                                 + " | " + Playstyle.FromId(weeklyChallengeInfo.AiAttPlaystyleId).Description;
                // Over 40 characters, the two long semi labels are shortened; each replacement
                // saves 6 characters, so a 42-character string containing both drops to 30.
                if (aiManagerCombinedPlayStyle.DefaultTo(string.Empty).Length > 40)
                {
                    aiManagerCombinedPlayStyle = aiManagerCombinedPlayStyle
                        .Replace("Semi defensive", "Semi def")
                        .Replace("Semi offensive", "Semi off");
                }
                AiManagerCombinedPlaystyleText = aiManagerCombinedPlayStyle;

                // AI lineup
                AiLineUpPlayers = new List<PlayerVm>(weeklyChallengeInfo.AiLineUpPlayers ?? new List<PlayerVm>());
                // The formation id is narrowed to byte for the name lookup; the unconverted id is
                // kept in AiFormationId.
                AiFormationText = FormationConsts.GetName((byte) weeklyChallengeInfo.AiFormationId);
                AiFormationId = weeklyChallengeInfo.AiFormationId;

                // Countdown timer
                ChallengeTimeLeftHeader = weeklyChallengeInfo.IsEnded ? "NEXT OPENS" : weeklyChallengeInfo.IsOpen ? "OPEN FOR" : "OPENS IN";
                // The header above uses the same order as the countdown target: ended, then open,
                // then not yet open.
                UpdateCountdownTimerNoLock();

                // Scores
                var myEntry = Data.WeeklyChallenge.MyEntry;
                // The pending arrays hold the current try's per-match goals; their count of filled
                // slots decides the pending score and the button below.
                var individualResults = GetIndividualResultsText(myEntry?.PendingForJson, myEntry?.PendingAgainstJson);
                var numIndividualMatchesWithResult = individualResults.numIndividualMatchesWithResult;
                var individualResultsText = individualResults.resultText;
                BestScoreText = GetScoreText(myEntry?.BestForJson, myEntry?.BestAgainstJson);
                // The pending score appears, in parentheses and with a leading space, only once
                // the current try has at least one result.
                PendingScoreText = numIndividualMatchesWithResult == 0 ? string.Empty : $" ({GetScoreText(myEntry?.PendingForJson, myEntry?.PendingAgainstJson)})";
                // With no entry the comparison is null and the result is false.
                ShouldShowIndividualResults = myEntry?.CurrentTryNum > 0;
                IndividualResultsText = individualResultsText;

                // Played matches
                CurrentTryNum = myEntry?.CurrentTryNum ?? 0;
                MyInspiration = Data.WeeklyChallenge.MyInspiration;
                InspirationHeader = $"Inspiration: {Data.WeeklyChallenge.MyInspiration}";

                // Aftermatch or go again button
                PlayButtonText = myEntry == null || myEntry.CurrentTryNum == 0
                    ? "Start challenge"
                    : numIndividualMatchesWithResult < 8
                        ? "Play next match"
                        : "Improve Score";
                // Mirrors the button text: no entry or try 0 starts a challenge, fewer than 8
                // results plays the next match, and all 8 offers a new try.
                PlayButtonCommand = myEntry == null || myEntry.CurrentTryNum == 0
                    ? new Command(CmdStartChallenge)
                    : numIndividualMatchesWithResult < 8
                        ? new Command(CmdPlayNextMatch)
                        : new Command(CmdImproveScore);
                // Clickable only while the challenge is open, whatever command is assigned.
                CanClickPlayButton = weeklyChallengeInfo.IsOpen;

                _highScore = Data.WeeklyChallenge.HighScore;
                UpdateHighScoreStuffDependentOnTimeNoLock();
            }
        }

        /// <summary>
        /// Public entry for periodic countdown updates; it takes the lock so it does not read
        /// _infoVm halfway through a refresh.
        /// </summary>
        public async void UpdateCountdownTimerLocked()
        {
            using (await _asyncLockPlayMatchAndRevealState.LockAsync())
            {
                UpdateCountdownTimerNoLock();
            }
        }

        /// <summary>
        /// Shows "n/a" when there is no info or the start ticks are below 1.
        /// </summary>
        private void UpdateCountdownTimerNoLock()
        {
            if (_infoVm == null || _infoVm.StartTimeUtcTicks < 1)
            {
                ChallengeTimeLeftText = "n/a";
                return;
            }

            // Counts down to the next challenge's start once ended, to the stop time while open,
            // otherwise to the start time.
            var countdownTimeTicks = _infoVm.IsEnded
                ? _infoVm.NextChallengeStartTimeUtcTicks
                : _infoVm.IsOpen
                    ? _infoVm.StopTimeUtcTicks
                    : _infoVm.StartTimeUtcTicks;
            ChallengeTimeLeftText = Toolkit.BuildShortCountdownText(countdownTimeTicks);
        }

        /// <summary>
        /// Public entry for re-checking the reveal time as time passes, under the same lock as the
        /// refresh.
        /// </summary>
        public async void UpdateHighScoreStuffDependentOnTimeLocked()
        {
            using (await _asyncLockPlayMatchAndRevealState.LockAsync())
            {
                UpdateHighScoreStuffDependentOnTimeNoLock();
            }
        }

        private void UpdateHighScoreStuffDependentOnTimeNoLock()
        {
            if (_infoVm == null)
            {
                return;
            }

            // Hidden while the reveal time is judged to lie in the future, and IsHighScoreRevealed
            // is always set to the opposite.
            IsHighScoreHidden = Toolkit.IsServerTimeUtcProbablyInTheFuture(_infoVm.HighScoreRevealTimeUtcTicks, 5);
            IsHighScoreRevealed = !IsHighScoreHidden;
            // The header stays visible while hidden so the reveal countdown can show; the body
            // shows only once revealed and entries exist.
            ShouldShowHighScoreHeader = IsHighScoreHidden || _highScore?.Entries?.HasItems() == true;
            HighScoreHeader = _infoVm.AiTeamName.IsNotEmpty() ? $"Top scores vs {_infoVm.AiTeamName}" : "Top scores";
            HighScoreRevealEtaText = IsHighScoreHidden ? $"Reveals in {Toolkit.BuildShortCountdownText(_infoVm.HighScoreRevealTimeUtcTicks)}..." : string.Empty;
            ShouldShowHighScoreBody = !IsHighScoreHidden && _highScore?.Entries?.HasItems() == true;
        }

        /// <summary>
        /// PlayButtonCommand stays null until a refresh has found challenge info.
        /// </summary>
        public void OnPlayButtonClicked()
        {
            PlayButtonCommand.Execute(null);
        }

        /// <summary>
        /// Shows a spinner, asks the server for a new try, and turns each known failure code into a
        /// popup before returning.
        /// </summary>
        private async void CmdStartChallenge()
        {
            await SpinnerStartAsync("Requesting access...");

            var result = await App.Api.StartNewWeeklyChallenge();
            // Quotes the cost of the try after the current one, for example try 3 when
            // CurrentTryNum is 2.
            if (result.ResultCode == ResultCode.NotEnoughTokens) { await PopupInsufficientTokens(FormulaService.GetTokenCostOfWeeklyTryNum(CurrentTryNum + 1)); return; }
            if (result.ResultCode == ResultCode.WeeklyUnavailable) { await Popup("Challenge unavailable", "This challenge is currently not open for participation."); return; }
            if (result.ResultCode == ResultCode.WeeklyRequiresD6OrBetter) { await Popup("Requirements not met", "This game mode unlocks upon reaching Division 6"); return; }

            // The local state was behind the server, so club info and weekly data are refreshed;
            // the new data should swap the button to "Play next match".
            if (result.ResultCode == ResultCode.WeeklyPrevAttemptNotComplete)
            {
                await UpdateClubInfo();
                await App.PeriodicRefreshService.RunNow(Sidelines.App.Domain.Consts.JobId.WeeklyChallengeInfoRefresh);
                await Popup("Please retry :)", "The state seemed to be outdated. Fetched new data. You should have the 'Play next match' button now, instead of 'Start challenge'");
                return;
            }

            // On success the weekly data is refreshed at once so the button and scores follow the
            // new try.
            if (await ContinueWithAsync(result, showSuccessToast: true))
            {
                await App.PeriodicRefreshService.RunNow(Sidelines.App.Domain.Consts.JobId.WeeklyChallengeInfoRefresh);
                if (result.TokenCost > 0)
                {
                    await UpdateClubInfo(); // If not force updated, the user can click play next match with missing tokens - and get a backend error. 
                }
                await Popup("You're in!", "Good luck!");
            }

            // Reached after a success or an unhandled failure, but not after the early returns
            // above.
            await SpinnerStopAsync();
        }

        /// <summary>
        /// Holds the lock for the whole match, so a refresh fired by the match result waits until
        /// the match has been shown.
        /// </summary>
        private async void CmdPlayNextMatch()
        {
            using (await _asyncLockPlayMatchAndRevealState.LockAsync())
            {
                // Shows a notification for 4 seconds while the server picks the match.
                App.Page.HomeTabFeats.Notify($"Summoning {NameNormalizedAiManagerName}...", 4);

                var matchResult = await App.Api.PlayNextWeeklyChallengeMatch();
                if (matchResult.ResultCode == ResultCode.QueueMatchingUnavailable) { await Popup("Matching unavailable", $"Matching is currently unavailable. It will most likely be available again soon 👍"); return; }
                if (matchResult.ResultCode == ResultCode.WeeklyAllAttemptsCompleted) { await Popup("Challenge complete", $"You've completed the challenge and should see 'Retry challenge' and not 'Play next match'!"); return; }
                if (matchResult.ResultCode == ResultCode.QueueRosterIncomplete)
                {
                    await Popup(
                        StackVertical
                            .Add(BigHeaderLabel("Team not ready"))
                            .Add(Label(matchResult.Message).FullHorizCenter().AirBelowBig())
                            .Add(Button("Roster", async () => { await Toolkit.CloseAllPopupsAsync(); await App.Page.SquadTabRoster.NavigateTo(); }, 1500))
                            .ToPopup());
                    return;
                }

                // On success the last-seen event index is reset to 0 and the result is stored in
                // memory and on the device before being shown.
                if (await ContinueWithAsync(matchResult, showSuccessToast: true))
                {
                    Pref.LastMatchEvtIdxSeen = 0;
                    Toolkit.LastMatch = matchResult;
                    Toolkit.SaveLastMatchToDevice(matchResult);
                    await Toolkit.ShowMatchAsync(matchResult, false, false, false);
                }

                // Keeps the lock for one more second after the match has been shown.
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Does nothing before a first try; otherwise it asks for confirmation, and Proceed closes
        /// the popup and calls CmdStartChallenge, which requests the new try.
        /// </summary>
        private async void CmdImproveScore()
        {
            if (CurrentTryNum < 1)
                return;

            var resultPopupElement = StackVertical
                .Add(BigHeaderLabel("Improve Score"))
                .Add(Label($"Start a new try, with {8} new matches?").FullHorizCenter().AirBelowSmall())
                .Add(Label("Don't worry if you don't beat your previous Score - only your best Score of the week counts!").FullHorizCenter());

            // Priced like the start of a try, one past the current try number.
            int tokenCost = FormulaService.GetTokenCostOfWeeklyTryNum(CurrentTryNum + 1);
            resultPopupElement.Add(TokenIconStackWithText("Rebuy cost\u00A0", tokenCost, autosize: true)
                .HorizCenter()
                .AirAboveBig()
            );

            resultPopupElement
                .Add(StackHorizontal
                    .Add(Button("Cancel", () => Toolkit.CloseLastPopupAsync(), 1500).Red().AirRightSmall())
                    .Add(Button("Proceed", async () => { await Toolkit.CloseLastPopupAsync(); CmdStartChallenge(); }, 1500).Green().AirLeftSmall())
                    .AirAboveBig());

            await Popup(resultPopupElement.ToPopup());
        }

        /// <summary>
        /// Builds the result row for up to 8 matches. A slot shows "for-against" only if both
        /// arrays reach it and both values are non-null, otherwise a dash; slots are separated by
        /// three non-breaking spaces and the trailing separator is trimmed. A failed parse leaves
        /// an array of 8 nulls. Example: for [2,1] and against [0,1] give count 2 and "2-0", "1-1"
        /// followed by six dashes.
        /// </summary>
        public (int numIndividualMatchesWithResult, string resultText) GetIndividualResultsText(string jsonFor, string jsonAgainst)
        {
            const int maxMatches = 8;

            var jsonFor2 = new int?[maxMatches];
            var jsonAgainst2 = new int?[maxMatches];
            if (JsonTools.TryFromJson<int?[]>(jsonFor, out var jsonForNullable))
            {
                jsonFor2 = jsonForNullable;
            }
            if (JsonTools.TryFromJson<int?[]>(jsonAgainst, out var jsonAgainstNullable))
            {
                jsonAgainst2 = jsonAgainstNullable;
            }

            var numIndividualMatchesWithResult = 0;
            string resultText = string.Empty;
            // Entries past index 7 are ignored.
            for (int i = 0; i < maxMatches; i++)
            {
                if (jsonFor2.Length <= i 
                    || jsonAgainst2.Length <= i 
                    || !jsonFor2[i].HasValue
                    || !jsonAgainst2[i].HasValue)
                {
                    resultText += "—\u00A0\u00A0\u00A0";
                    continue;
                }
                
                numIndividualMatchesWithResult++;
                resultText += $"{jsonFor2[i]}-{jsonAgainst2[i]}\u00A0\u00A0\u00A0";
            }

            return (numIndividualMatchesWithResult, resultText.TrimEnd(' ', '\u00A0'));
        }

        /// <summary>
        /// Returns the average goal difference rounded to two places and formatted with N2 in the
        /// current culture, or "0" if either array fails to parse. Example: for [3,1,null] and
        /// against [1,1,null] average 2 and 1, giving "1.00".
        /// </summary>
        private string GetScoreText(string jsonFor, string jsonAgainst)
        {
            var (averageGoalsFor, averageGoalsAgainst, success) = TryGetAvgGoalsForAndAgainstFromJson(jsonFor, jsonAgainst);
            if (success == false)
            {
                return "0";
            }
            return Math.Round(Convert.ToDouble(averageGoalsFor - averageGoalsAgainst), 2).ToString($"N{2}");
        }

        /// <summary>
        /// Averages only the non-null entries of each array; an empty or all-null array averages 0.
        /// If either parse fails the result is (0, 0, false).
        /// </summary>
        public static (double averageGoalsFor, double averageGoalsAgainst, bool success) TryGetAvgGoalsForAndAgainstFromJson(string jsonFor, string jsonAgainst)
        {
            if (!JsonTools.TryFromJson(jsonFor, out int?[] forGoals) || !JsonTools.TryFromJson(jsonAgainst, out int?[] againstGoals))
            {
                return (0, 0, false);
            }

            double averageGoalsFor = !forGoals.Any(x => x != null) ? 0 : forGoals.Where(x => x != null).Average(x => x) ?? 0;
            double averageGoalsAgainst = !againstGoals.Any(x => x != null) ? 0 : againstGoals.Where(x => x != null).Average(x => x) ?? 0;
            return (averageGoalsFor, averageGoalsAgainst, true);
        }

        public string InspirationHeader
        {
            get => _inspirationHeader;
            set => SetProperty(ref _inspirationHeader, value, nameof(InspirationHeader));
        }

        /// <summary>
        /// Copied from the challenge data on each refresh; the same value also feeds
        /// InspirationHeader.
        /// </summary>
        public short MyInspiration
        {
            get => _myInspiration;
            set => SetProperty(ref _myInspiration, value, nameof(MyInspiration));
        }

        /// <summary>
        /// Read by CmdImproveScore and for token prices, which quote CurrentTryNum + 1; 0 when
        /// there is no entry.
        /// </summary>
        public short CurrentTryNum
        {
            get => _currentTryNum;
            set => SetProperty(ref _currentTryNum, value, nameof(CurrentTryNum));
        }

        public bool IsHighScoreHidden
        {
            get => _isHighScoreHidden;
            set => SetProperty(ref _isHighScoreHidden, value, nameof(IsHighScoreHidden));
        }

        public bool ShouldShowHighScoreHeader
        {
            get => _shouldShowHighScoreHeader;
            set => SetProperty(ref _shouldShowHighScoreHeader, value, nameof(ShouldShowHighScoreHeader));
        }

        public bool ShouldShowHighScoreBody
        {
            get => _shouldShowHighScoreBody;
            set => SetProperty(ref _shouldShowHighScoreBody, value, nameof(ShouldShowHighScoreBody));
        }

        public string HighScoreHeader
        {
            get => _highScoreHeader;
            set => SetProperty(ref _highScoreHeader, value, nameof(HighScoreHeader));
        }

        public bool IsHighScoreRevealed
        {
            get => _isHighScoreRevealed;
            set => SetProperty(ref _isHighScoreRevealed, value, nameof(IsHighScoreRevealed));
        }

        public string HighScoreRevealEtaText
        {
            get => _highScoreRevealEtaText;
            set => SetProperty(ref _highScoreRevealEtaText, value, nameof(HighScoreRevealEtaText));
        }

        public bool CanClickPlayButton
        {
            get => _canClickPlayButton;
            set => SetProperty(ref _canClickPlayButton, value, nameof(CanClickPlayButton));
        }

        /// <summary>
        /// Assigned only by the refresh, as a new Command each time.
        /// </summary>
        public ICommand PlayButtonCommand
        {
            get => _playButtonCommand;
            set => SetProperty(ref _playButtonCommand, value, nameof(PlayButtonCommand));
        }

        public string PlayButtonText
        {
            get => _playButtonText;
            set => SetProperty(ref _playButtonText, value, nameof(PlayButtonText));
        }

        public bool ShouldShowIndividualResults
        {
            get => _shouldShowIndividualResults;
            set => SetProperty(ref _shouldShowIndividualResults, value, nameof(ShouldShowIndividualResults));
        }

        public string IndividualResultsText
        {
            get => _individualResultsText;
            set => SetProperty(ref _individualResultsText, value, nameof(IndividualResultsText));
        }

        public string BestScoreText
        {
            get => _bestScoreText;
            set => SetProperty(ref _bestScoreText, value, nameof(BestScoreText));
        }

        /// <summary>
        /// Either empty or " (x.xx)" with a leading space, so it can follow the best score
        /// directly.
        /// </summary>
        public string PendingScoreText
        {
            get => _pendingScoreText;
            set => SetProperty(ref _pendingScoreText, value, nameof(PendingScoreText));
        }

        public string ChallengeTimeLeftHeader
        {
            get => _challengeTimeLeftHeader;
            set => SetProperty(ref _challengeTimeLeftHeader, value, nameof(ChallengeTimeLeftHeader));
        }

        /// <summary>
        /// Written by the countdown helper, either "n/a" or the short countdown text.
        /// </summary>
        public string ChallengeTimeLeftText
        {
            get => _challengeTimeLeftText;
            set => SetProperty(ref _challengeTimeLeftText, value, nameof(ChallengeTimeLeftText));
        }

        /// <summary>
        /// Falls back to "Opponent" when the info has no name; the match notification also uses it.
        /// </summary>
        public string NameNormalizedAiManagerName
        {
            get => _nameNormalizedAiManagerName;
            set => SetProperty(ref _nameNormalizedAiManagerName, value, nameof(NameNormalizedAiManagerName));
        }

        public string NameNormalizedAiTeamName
        {
            get => _nameNormalizedAiTeamName;
            set => SetProperty(ref _nameNormalizedAiTeamName, value, nameof(NameNormalizedAiTeamName));
        }

        public string AiManagerCombinedPlaystyleText
        {
            get => _aiManagerCombinedPlaystyleText;
            set => SetProperty(ref _aiManagerCombinedPlaystyleText, value, nameof(AiManagerCombinedPlaystyleText));
        }

        /// <summary>
        /// Looked up by name from the byte-cast formation id on each refresh.
        /// </summary>
        public string AiFormationText
        {
            get => _aiFormationText;
            set => SetProperty(ref _aiFormationText, value, nameof(AiFormationText));
        }
    }
}
