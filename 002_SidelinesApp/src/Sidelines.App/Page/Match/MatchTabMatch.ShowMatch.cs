/*
 * Plays a recorded match back on the match page one event at a time. ShowMatchProtected first runs
 * setup on a background task: it stores the match, builds the player lookup and the position
 * display manager, picks the back page, saves live matches as replays, updates tournament reveal
 * preferences and derives the base speed and recent-form strings. It then updates the header on
 * the main thread and navigates. After that it loops over MatchEvents, where substitution,
 * playstyle, formation and skill-up events are shown and skipped, and other events update minute,
 * possession, score, ball positions, text and stats, then wait a speed-based delay. Live matches
 * trigger data refreshes after the loop, and the ending fades the page down and reveals the exit
 * button; clearing Toolkit.IsShowingMatch stops playback at the next event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.Domain;
using Sidelines.App.DisplayManager.Match;
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Page.Match;

public partial class MatchTabMatch
{
    /// <summary>
    /// Prefixes the rank with a hash, so 3 becomes "#3".
    /// </summary>
    private string GetRankText(int rank)
    {
        return $"#{rank}";
    }
    
    /// <summary>
    /// Picks the home or away guid, manager, team and premium flag from the one flag, and returns
    /// ShowManagerAsync's task unawaited for the caller to await.
    /// </summary>
    private Task OnManagerClicked(MatchResultVm match, bool wasHomeManagerClicked, byte divisionId)
    {
        var managerGuid = wasHomeManagerClicked ? match.HomePublicManagerGuid : match.AwayPublicManagerGuid;
        var manager = wasHomeManagerClicked ? match.HomeManager : match.AwayManager;
        var team = wasHomeManagerClicked ? match.HomeTeam : match.AwayTeam;
        var showPremium = wasHomeManagerClicked ? match.HomeShowPremium : match.AwayShowPremium;
        return ManagerViewBuilder.ShowManagerAsync(managerGuid, manager, team, showPremium, divisionId);
    }

    /// <summary>
    /// Clamps MatchSpeed to at least 25, then to at most the member maximum, and scales it by 0.02.
    /// A preference of 100 gives 2.0, 25 gives 0.5 and 500 gives 10.0; if the member maximum is
    /// below 25 the maximum wins, since AtMost runs last.
    /// </summary>
    private void UpdateBaseMatchSpeed()
    {
        var absMax = 2;
        _baseMatchSpeed = absMax * 0.01 * 
                          Pref.MatchSpeed
                              .AtLeast(25) //absolute min
                              .AtMost(GetMyMaxMatchSpeed()); //member privileges
        
        // Only the upper clamp applies here, which is enough because the check is against 500.
        _isPremiumMaxSpeed = Pref.MatchSpeed.AtMost(GetMyMaxMatchSpeed()) >= 500;
    }

    /// <summary>
    /// Reads _match, so it must run after _match is assigned; it builds views for both sides and
    /// forces a first render of the player view.
    /// </summary>
    private void InitDmPlayerPositions()
    {
        _dmPos = new DmPlayerPositions(JsonTools.Clone(_match.HomePlayers), JsonTools.Clone(_match.AwayPlayers),
            GetFormation(_match.HomeFormationId), GetFormation(_match.AwayFormationId),
            CreatePlayerPosStackAsync, SetDisplayedPlayerView);
        _dmPos.CreateViews(includeHome: true, includeAway: true);
        _dmPos.UpdatePlayerView(forcePlayerViewRender: true);
    }
    
    /// <summary>
    /// isReplay decides the back page, whether the match is saved as a replay and whether viewing
    /// progress and post-match refreshes happen; allowUpdateTournamentRevealData gates the
    /// tournament reveal preferences; isSpectatePubMatch sends replays back to the Pub page.
    /// </summary>
    public async Task ShowMatchProtected(MatchResultVm match, bool isReplay, bool allowUpdateTournamentRevealData, 
        bool isSpectatePubMatch = false)
    {
        // Overwritten inside the setup task before the event loop reads it.
        int maxMatchSpeed = 100; //will be set properly later
        string? homeForm = null, awayForm = null;
        int currHomeScore = 0, currAwayScore = 0;
        var hasFadedInPossessionAndBelow = false;
        var texts = new List<TextCollection>();

        // Awaited in full, so every field the UI code reads below is set before the main-thread
        // block runs.
        await Task.Run(async () =>
        {
            // The event loop checks this flag before each event and returns as soon as it is
            // cleared.
            Toolkit.IsShowingMatch = true;
            Toolkit.DelayWorkExtended();
            
            if (!match.IsWeekly)
            {
                Toolkit.VibrateLong();
            }
            
            // Assigned before InitDmPlayerPositions, which reads the player lists and formation
            // ids from _match.
            _match = match;

            _playerListCopy = await BuildPlayerListCopyAsync();
            
            InitDmPlayerPositions();

            // Persists the clamp so the stored preference never stays above what the member may
            // use.
            if (Pref.MatchSpeed > GetMyMaxMatchSpeed())
            {
                Pref.MatchSpeed = GetMyMaxMatchSpeed();
            }

            _enableGoalVibration = Pref.EnableGoalVibration;
            texts = Texts.Match.All;
            _isReplay = isReplay;
            _isSpectating = _match.IsSpectatorsView;
            _isSharedTournamentFinalReplay = _match.IsSharedTournamentFinalReplay;
            _isWeeklyChallengeMatch = match.IsWeekly;

            // True only for a live, non-tournament, non-friendly match whose player list was
            // fetched after the match was played.
            _shouldOffsetOwnStats = !isReplay
                                    && !_match.IsTournamentMatch
                                    && !_match.IsFriendly
                                    && Data.PlayerListRetrievedUtcTicks > _match.PlayedTimeUtcTicks;

            // Pub spectating goes back to Pub, shared tournament final replays and spectating go
            // to the home overview, other replays go to match history; live matches leave BackPage
            // unchanged.
            if (_isReplay)
            {
                if (isSpectatePubMatch)
                {
                    BackPage = App.Page.Pub;
                }
                else if (_isSharedTournamentFinalReplay || _isSpectating)
                {
                    BackPage = App.Page.HomeTabOverview;
                }
                else
                {
                    BackPage = App.Page.MatchTabHistory;
                }
            }
            else
            {
                // Live matches are saved as replays before playback starts, and friendlies
                // additionally raise a saved notification.
                await Toolkit.SaveReplayAsync(_match);
                if (_match.IsFriendly)
                {
                    Data.NotifyNewFriendlyMatchSaved();
                }
            }

            // Home players are added first, so when a Guid appears on both sides the home entry is
            // kept and the away one is skipped.
            _allPlayers = new Dictionary<Guid, TinyMatchPlayerVm>();

            foreach (var vm in _match.HomePlayers)
            {
                if (!_allPlayers.ContainsKey(vm.Guid))
                {
                    _allPlayers.Add(vm.Guid, vm);
                }
            }

            foreach (var add in _match.AwayPlayers)
            {
                if (!_allPlayers.ContainsKey(add.Guid))
                {
                    _allPlayers.Add(add.Guid, add);
                }
            }

            //A final win will reveal the full result, otherwise movement to next round is needed
            if ((match.IsTournamentMatch & allowUpdateTournamentRevealData))
            {
                // A final reveals every round (999) and keeps the final result revealed for four
                // days from now.
                if (match.IsTournamentFinal)
                {
                    Pref.HighestTournamentRoundToReveal = 999;
                    Pref.RevealTournamentFinalResultUntilUtcTicks = DateTime.UtcNow.AddDays(4).Ticks;
                }
                else if (match.TournamentRound >= 6)
                {
                    // isWin picks the score comparison by IsPlayingAtHome; when true every round
                    // is revealed, otherwise only the next one, so round 6 sets 7.
                    var isWin = match.IsPlayingAtHome
                        ? match.HomeScore < match.AwayScore
                        : match.AwayScore < match.HomeScore;

                    Pref.HighestTournamentRoundToReveal = isWin ? 999 : match.TournamentRound + 1;
                }
            }

            // Read once here; the loop uses this value for the fast-forward speed check.
            maxMatchSpeed = GetMyMaxMatchSpeed();

            UpdateBaseMatchSpeed();

            // Keeps the last three result ids, maps each through IdWinDrawLossTexts and
            // concatenates them with a leading space, so [a, b, c, d] yields " " + texts of b, c,
            // d; missing or empty JSON leaves the form null.
            if (_match.HomeRecentResultsJson.TryFromJson(out List<int>? res) && res.HasItems())
            {
                homeForm = $" {res.TakeLast(3).Select(r => SharedConsts.Match.IdWinDrawLossTexts[r]).Aggregate((x, y) => x + y)}";
            }

            if (_match.AwayRecentResultsJson.TryFromJson(out List<int>? res2) && res2.HasItems())
            {                
                awayForm = $" {res2.TakeLast(3).Select(r => SharedConsts.Match.IdWinDrawLossTexts[r]).Aggregate((x, y) => x + y)}";
            }
        });

        // UI work after setup: keeps the screen on, labels the exit button by spectating or replay
        // state and shows the matching title label.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            DeviceDisplay.KeepScreenOn = true;
            _btnExitGame.Text = _isSpectating ? "Exit" : isReplay ? "Close replay" : "Exit the sidelines";
            _lblReplayTitle.ShowWhen(isReplay && !_isSpectating);
            _lblSpectatingTitle.ShowWhen(isReplay && _isSpectating);
            _lblFriendlyTitle.ShowWhen(_match.IsFriendly);
            _lblTournamentTitle.ShowWhen(_match.IsTournamentMatch);
            _lblWeeklyTitle.ShowWhen(_match.IsWeekly);
            DisplayMatchMetaData(homeForm, awayForm);
        });
        
        await NavigateTo();
        
        // Set one second in the past, and popups are closed only once the on-entering hold time
        // has passed.
        Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(-1);
        
        if (Toolkit.DontClosePopupsOnEnteringMatchUntilUtc < DateTime.UtcNow)
        {
            await Toolkit.CloseAllPopupsAsync();
        }
        
        Toolkit.DontAllowBackBeforeUtc = DateTime.UtcNow;
        await SpinnerStopAsync();
        
        // A null ClubInfo makes the lifted comparison false, so the tip only shows for clubs with
        // fewer than three games at speeds below 200.
        if (ClubInfo?.NumGamesPlayed < 3 && Pref.MatchSpeed < 200)
        {
            Notify("Tip: Adjust match preferences using the settings icon in the top right corner", 5);
        }

        await Task.Run(() => ShowSelectedBottomViewAsync(isManualPlayerViewToggle: false));

        // Counts events actually shown, side events included; null events are skipped without
        // counting, so it can trail _index, and it is compared with LastMatchEvtIdxSeen.
        var evtIdx = 0;
        
        // _index is a field, so the current position is visible to other members while playback
        // runs.
        for (_index = 0; _index < _match.MatchEvents.Count; _index++)
        {
            if (!Toolkit.IsShowingMatch)
            {
                // Returning here skips the post-match refreshes and the fade-out as well.
                return;
            }

            var matchEvent = _match.MatchEvents[_index];
            if (matchEvent is null)
            {
                continue;
            }
            
            //Match view, but user turned app off
            while (_index % 5 == 0 && !AndroidHooks.IsAppVisible())
            {
                await Task.Delay(1000);
            }
            
            // Live matches fast-forward through events already shown in an earlier viewing; any
            // match fast-forwards when the clamped speed is 1500 or more.
            var isFastForward = (!isReplay && evtIdx < Pref.LastMatchEvtIdxSeen) || Pref.MatchSpeed.AtMost(maxMatchSpeed) >= 1500;

            // Substitution events are shown only when both names resolve; like the other side
            // events they count toward evtIdx but skip the minute, possession, text and delay
            // below.
            if (matchEvent.EventTypeEnumId == 37)
            {
                string playerOneName = GetPlayerName(matchEvent.Player1Guid),
                    playerTwoName = GetPlayerName(matchEvent.Player2Guid);

                if (playerOneName.IsNotEmpty() && playerTwoName.IsNotEmpty())
                {
                    if (_dmPos?.IsInitialized ?? false)
                    {
                        _dmPos.OnPlayerSubstitution(matchEvent.IsPlayer1Home, matchEvent.Player1Guid, matchEvent.Player2Guid);
                    }
                    
                    ShowSubstitution(playerOneName, playerTwoName, matchEvent.Minute,
                        matchEvent.IsPlayer1Home ? _homeColor : _awayColor, isFastForward);
                }

                evtIdx++;
                continue;
            }
            
            if (matchEvent.EventTypeEnumId == 38)
            {
                var teams = matchEvent.NewPlaystyles;
                // Only an array of exactly three playstyle ids is shown; each is cut to its first
                // three letters after removing "semi ", so a description "Semi Defensive" becomes
                // "def", then "Def", and gains an "s" to give "sDef", joined with " | ".
                if (teams != null && teams.Length == 3)
                {
                    var team = matchEvent.IsPlayer1Home ? _match.HomeTeam : _match.AwayTeam;

                    var playstyleString = string.Empty;
                    foreach (var genericPlaystyle in teams)
                    {
                        var playstyle = Playstyle.FromId(genericPlaystyle);
                        var shouldUseSemiPrefix = playstyle.Id.IsOneOf(Playstyle.SemiDefensive.Id, Playstyle.SemiOffensive.Id);
                        var short1 = playstyle.Description.ToLowerSafe()
                                         .ReplaceSafe("semi ", string.Empty)
                                         .SubstrSafe(0, 3)
                                         .FirstToUpper();

                        if (shouldUseSemiPrefix)
                        {
                            short1 = "s" + short1;
                        }

                        if (playstyleString.Length > 0)
                        {
                            playstyleString += " | ";
                        }

                        playstyleString += short1;
                    }
                    
                    ShowPlaystyleChange(team, playstyleString, matchEvent.Minute, matchEvent.IsPlayer1Home ? _homeColor : _awayColor, isFastForward);
                }

                evtIdx++;
                continue;
            }
            
            if (matchEvent.EventTypeEnumId == 39)
            {
                var formationId = matchEvent.NewFormationId;
                // Ids outside 1 to 7 are ignored apart from counting the event.
                if (formationId >= 1 && formationId <= 7)
                {
                    if (_dmPos?.IsInitialized ?? false)
                    {
                        var formation = GetFormation(formationId);
                        _dmPos.OnNewFormation(matchEvent.IsPlayer1Home, formation);
                    }

                    var team = matchEvent.IsPlayer1Home ? _match.HomeTeam : _match.AwayTeam;
                    var formationName = SharedConsts.FormationConsts.GetName(formationId);
                    
                    // Weekly matches write the formation into the first extra-info label, others
                    // into the second, followed by the _homeForm or _awayForm field.
                    Uif(() =>
                    {
                        if (matchEvent.IsPlayer1Home)
                        {
                            (_isWeeklyChallengeMatch ? _lblHomeExtraInfo1 : _lblHomeExtraInfo2).Text = formationName + _homeForm;
                        }
                        else
                        {
                            (_isWeeklyChallengeMatch ? _lblAwayExtraInfo1 : _lblAwayExtraInfo2).Text = formationName + _awayForm;
                        }
                    });
                    
                    ShowFormationChange(team, formationName, matchEvent.Minute,
                        matchEvent.IsPlayer1Home ? _homeColor : _awayColor, isFastForward);
                }

                evtIdx++;
                continue;
            }
            
            if (matchEvent.EventTypeEnumId == 34)
            {
                string playerName = GetPlayerName(matchEvent.Player1Guid);
                if (playerName.IsNotEmpty())
                {
                    ShowSkillup(playerName, matchEvent.SkillId,
                        matchEvent.IsPlayer1Home ? _homeColor : _awayColor, isFastForward);
                }

                evtIdx++;
                continue;
            }
            
            // Yellow cards have no continue, so after the card is shown they also run as a normal
            // event with text, stats and delay.
            if (matchEvent.EventTypeEnumId is 31 or 32)
            {
                var playerName = GetPlayerName(matchEvent.Player1Guid);
                if (playerName.IsNotEmpty())
                {
                    ShowYellowCard(playerName, matchEvent.Minute, 
                        matchEvent.IsPlayer1Home ? _homeColor : _awayColor, isFastForward);
                }
            }
            
            Uif(() =>
            {
                // The first apostrophe is transparent, so it takes up space without showing.
                _lblCurrentMinute.FormattedText = LabelFromSpans(
                    Span("'", true).Color(Color.Transparent).FontSize(MinuteFontSize),
                    Span(matchEvent.Minute.NiceNumber() + "'", true).FontSize(MinuteFontSize)).FormattedText;

                // Converts the percentage to a fraction, so 56 shows 56% for home and 44% for
                // away; the bar only moves after minute 0.
                _possession = 0.01 * matchEvent.HomePossessionPct;
                _lblPossessionValue.FormattedText = LabelFromSpans(
                    Span((_possession * 100).NiceNumber(0) + "%").Color(_homeColor).FontSize(16),
                    Span("    POSSESSION    ").Color(Styling.ColorVeryLightGray),
                    Span((100 - _possession * 100).NiceNumber(0) + "%").Color(_awayColor).FontSize(16)).FormattedText;
                if (matchEvent.Minute > 0)
                {
                    _possessionBar.SetProgress(matchEvent.HomePossessionPct);
                }
            });

            // Event type 0 is treated as an injury; goals raise the local score here, before the
            // main-thread block below reads it.
            if (matchEvent.EventTypeEnumId == 0)
            {
                AddInjury(matchEvent);
            }
            else if (matchEvent.IsHomeGoal)
            {
                currHomeScore++;
                AddScorer(_homeScoreRecords, _homeInjuryStacks, _stackHomeGoals, matchEvent);
            }
            else if (matchEvent.IsAwayGoal)
            {
                currAwayScore++;
                AddScorer(_awayScoreRecords, _awayInjuryStacks, _stackAwayGoals, matchEvent);
            }

            var shouldFadeMatchTextChanges = !isFastForward;
            // The divisor is floored at 1 in the next step, so fades never exceed 200 ms: base 2.0
            // gives 200 ms, base 4.0 gives 100 ms and base 0.5 also gives 200 ms.
            var fastForwardDivisor = (_baseMatchSpeed * 0.5).AtLeast(0.5);
            var fadeTime = Convert.ToInt32(200 / fastForwardDivisor.AtLeast(1));
            (FormattedString matchEventRichText, int matchTextLength) = BuildMatchEventRichText(matchEvent, texts);

            // The returned task is not awaited, so the loop carries on while it runs.
            UpdateBallHolderPositionAsync(matchEvent, isFastForward, fadeTime);
            
            // The ball holder is Player1 or Player2; the target is whichever player is flagged,
            // otherwise Guid.Empty.
            var playerGuid = matchEvent.IsBallHolderPlayer1 ? matchEvent.Player1Guid : matchEvent.Player2Guid;

            if (playerGuid.IsValid())
            {
                var targetGuid = matchEvent.IsTargetP1 ? matchEvent.Player1Guid : matchEvent.IsTargetP2 ? matchEvent.Player2Guid : Guid.Empty;

                var eventTypesWithLowerAnchor = matchEvent.EventTypeEnumId.IsOneOf(24, 25, 26, 29, 18);

                var eventTypesWithBallHolderAsTarget = matchEvent.EventTypeEnumId == 22;

                var eventTypesWithSecondaryAsTarget =
                    matchEvent.EventTypeEnumId is 14 or 16;

                // For types 14 and 16, Player2 becomes the target when no target flag is set.
                if (eventTypesWithSecondaryAsTarget && targetGuid.NotValid())
                {
                    targetGuid = matchEvent.Player2Guid;
                }

                if (_dmPos?.IsInitialized ?? false)
                {
                    _dmPos.SetBallHolderAndTarget(matchEvent.IsBallHolderHome, playerGuid, targetGuid,
                        eventTypesWithLowerAnchor, eventTypesWithBallHolderAsTarget, eventTypesWithSecondaryAsTarget);

                    // The player view is redrawn per event only while it is the selected view.
                    if (Pref.IsMatchPlayerViewSelected)
                    {
                        _dmPos.UpdatePlayerView(forcePlayerViewRender: false);
                    }
                }
            }
            
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // On a goal the last-event text is cleared, the match date stays visible only
                // while both scores are 2 or less, and the new score is set before the frame
                // flashes in the scorer's colour.
                if (matchEvent.IsHomeGoal || matchEvent.IsAwayGoal)
                {
                    var newScoreText = LabelFromSpans(
                        Span($"{currHomeScore}", true).Color(_homeColor).FontSize(ScoreFontSize),
                        Span(" - ", true).FontSize(ScoreFontSize),
                        Span($"{currAwayScore}", true).Color(_awayColor).FontSize(ScoreFontSize)).FormattedText;

                    _lblLastEvent.Text = string.Empty;
                    
                    _lblMatchDate.ShowWhen(currAwayScore <= 2 && currHomeScore <= 2);
                    await Task.Delay(2);
                    
                    _lblCurrentScore.FormattedText = newScoreText;
                    await FlashGoalFrameAsync(matchEvent.IsHomeGoal ? _homeColor : _awayColor, isFastForward);
                }
                else if (shouldFadeMatchTextChanges)
                {
                    // Non-goal text dims to 0.75 before the swap and returns to 1 afterwards,
                    // unless fast-forwarding.
                    await _lblLastEvent.FadeToAsync(0.75, fadeTime);
                }

                _lblLastEvent.FormattedText = matchEventRichText;

                //Solves iOS forms bug - where text would occasionally not wrap, with assertion failure
                if (_lblLastEvent.Height < _lblLongestText.Height)
                {
                    _lblLastEvent.HeightRequest = _lblLongestText.Height;
                    _lblLongestText.Hide();
                }

                if (shouldFadeMatchTextChanges)
                {
                    await _lblLastEvent.FadeToAsync(1, fadeTime);
                }
                
                UpdateStats(matchEvent);

                // Possession, bar and bottom view fade in once, on the first event that reaches
                // this block.
                if (!hasFadedInPossessionAndBelow)
                {
                    hasFadedInPossessionAndBelow = true;
                    await _lblPossessionValue.FadeToAsync(1, StandardFadeTime);
                    await _possessionBar.FadeToAsync(1, StandardFadeTime);
                    await _presenterBottomView.FadeToAsync(1, StandardFadeTime);
                }

                await EnsureBallHolderLineIsVisibleAsync(isFastForward);
            });
            
            await Task.Run(async () =>
            {
                //Generic delay
                var baseDelayMillis = isFastForward ? 30d / 20 : 30 / _baseMatchSpeed;

                var specificDelayMillis = matchEvent.ExtraDisplayDuration * 1d;
                
                if (isFastForward)
                {
                    specificDelayMillis /= 2;
                }
                else
                {
                    // Extra display time is divided only when base × 0.15 exceeds 1: base 2.0
                    // keeps it whole, base 10 divides it by 1.5.
                    specificDelayMillis /= (_baseMatchSpeed * 0.15).AtLeast(1);
                }

                baseDelayMillis *= matchTextLength;

                // Example: base 2.0, 80 characters and 500 extra gives 500 + 1200 = 1700 ms; the
                // text part is at least 1 ms.
                await Task.Delay(Convert.ToInt32(specificDelayMillis + baseDelayMillis.AtLeast(1)));
                
                // Live matches record progress only after the delay, so a later viewing
                // fast-forwards through events already watched.
                if (!isReplay
                    && Pref.LastMatchEvtIdxSeen < evtIdx)
                {
                    Pref.LastMatchEvtIdxSeen = evtIdx;
                }

                evtIdx++;
            });
        }
        
        // Stamped before the refreshes, so their time counts toward the one-second pause.
        var delayUntilUtc = DateTime.UtcNow.AddSeconds(1);

        // Only live matches refresh data: weekly info for weekly matches, player list and club
        // info unless friendly, sponsor and division for league matches, the pub when the club has
        // one, and tournament and spotlight always.
        if (!_isReplay)
        {
            App.Data.NotifyHistoricMatchListChanged();
            
            if (_isWeeklyChallengeMatch)
            {
                await App.PeriodicRefreshService.RunNow("WeeklyChallengeInfoRefresh");
            }
            
            if (!_match.IsFriendly)
            {
                await App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");
                await Data.UpdateClubInfo();
            }

            if (_match.IsLeagueMatch)
            {
                if (Data.MySponsorDeal?.SponsorDeal is not null)
                {
                    await Data.UpdateMySponsorDeal();
                }

                await App.PeriodicRefreshService.RunNow("MyDivisionRefresh");
            }

            if (_match.WasD1SeasonMissionCompleted)
            {
                await App.MessageService.AddMessageAsync("Season mission complete!" + Environment.NewLine + Environment.NewLine +
                                                   "With your previous league match win, you completed this season's mission!" + Environment.NewLine +
                                                   $"Club Reputation has increased by 100.{Environment.NewLine}" + Environment.NewLine +
                                                   "Season missions display at the League tab, season rewards box.", 
                    flagAsNew: true);
            }
            
            if (!string.IsNullOrEmpty(ClubInfo?.Pub))
            {
                await App.PeriodicRefreshService.RunNow("PubChatRefresh");
                await App.PeriodicRefreshService.RunNow("PubInfoRefresh");
            }

            await App.PeriodicRefreshService.RunNow("TournamentInfoRefresh");
            await App.PeriodicRefreshService.RunNow("PeriodicSpotlightRefresh");
        }

        await DelayUntilUtc(delayUntilUtc);
        // Cleared once the post-match pause has passed.
        _overrideShouldShowPlayerViewPostMatch = false;
        
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await _lblLastEvent.FadeToAsync(0.7, 500);
            _frameLastEvent.Hide();

            if (Pref.PostMatchShowFullScorerLists)
            {
                RefreshScorerStack(_homeScoreRecords, _homeInjuryStacks, _stackHomeGoals);
                RefreshScorerStack(_awayScoreRecords, _awayInjuryStacks, _stackAwayGoals);
            }

            //Need to make sure this completes (if ff) before usage remaining can be shown
            //Otherwise, two display managers (matcher stats + usages) are going to get nuts
            using (var skillIncLock = await _lockSkillInc.LockAsync())
            {
            }
            
            if (_dmPos?.IsInitialized ?? false)
            {
                // Clears ball holder and target with Guid.Empty so no player stays highlighted.
                _dmPos.SetBallHolderAndTarget(!_match.IsPlayingAtHome, Guid.Empty, Guid.Empty, false, false, false);
                _dmPos.UpdatePlayerView(false);
            }
            
            _presenterBottomView.Show(_frameMatchStats);

            // Unless lights-on is preferred, elements fade to half opacity; the title labels start
            // unawaited and the following delay covers their fade.
            if (!Pref.PostMatchLeaveTheLightsOn)
            {
                await Task.WhenAll(_lblStadiumName.FadeToAsync(0.5, RegularFadeOutTimeMs),
                    _lnkMatchPrefs.FadeToAsync(0.5, RegularFadeOutTimeMs));
                await _lblNumSpectators.FadeToAsync(0.5, RegularFadeOutTimeMs);
                await _lblMatchDate.FadeToAsync(0.5, RegularFadeOutTimeMs);
                _lblReplayTitle.FadeToAsync(0.5, RegularFadeOutTimeMs);
                _lblWeeklyTitle.FadeToAsync(0.5, RegularFadeOutTimeMs);
                _lblFriendlyTitle.FadeToAsync(0.5, RegularFadeOutTimeMs);
                _lblTournamentTitle.FadeToAsync(0.5, RegularFadeOutTimeMs);
                _lblSpectatingTitle.FadeToAsync(0.5, RegularFadeOutTimeMs);

                await Task.Delay(RegularFadeOutTimeMs);
                
                await _gridTeamInfos.FadeToAsync(0.5, RegularFadeOutTimeMs);
                await _stackAwayGoals.FadeToAsync(0.5, RegularFadeOutTimeMs);
                await _stackHomeGoals.FadeToAsync(0.5, RegularFadeOutTimeMs);
                await _lblPossessionValue.FadeToAsync(0.5, RegularFadeOutTimeMs);
                await _possessionBar.FadeToAsync(0.5, RegularFadeOutTimeMs);
                await _gridBallHolderPos.FadeToAsync(0.5, RegularFadeOutTimeMs);
                await _lblBallHolder.FadeToAsync(0.5, RegularFadeOutTimeMs);
                await _lblTarget.FadeToAsync(0.5, RegularFadeOutTimeMs);
                await _presenterBottomView.FadeToAsync(0.5, RegularFadeOutTimeMs);
            }
            
            // Set after the fade-out whether or not it ran.
            _isDoneFadingOut = true;
            
            // The exit button turns blue on live matches when any player gained talent from
            // inspiration.
            if (!_isReplay && _match.PlayerPerformanceVm?.Any(p => p.GotTalentIncreaseFromInspiration) == true)
            {
                _btnExitGame.SetTextColor(Styling.ColorBlue);
            }
            
            // Starting at zero opacity lets the button fade in over 600 ms once shown.
            _btnExitGame.Opacity = 0;
            _btnExitGame.Show();
            await _btnExitGame.FadeToAsync(1, 600);
        });
    }
}
