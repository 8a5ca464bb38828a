/*
 * Turns the app's shared data into ready-to-bind display state for the club assistant and
 * sponsorship screens. The constructor subscribes to five Data events, and each handler reads the
 * latest snapshot and recomputes a group of properties whose setters go through SetProperty. Some
 * derived flags need facts from several sources at once: CanRequestNewContract and the sponsorship
 * stack flags need the sponsor deal, the assistant and the club info. Because those events can
 * arrive in any order, each of those handlers re-runs the shared Update helpers, so the value
 * produced after the last arrival is correct. Views are built by AssistantUiCreator, which is
 * handed AssistantActions where buttons need behaviour.
 */
using System;
using System.Threading.Tasks;
using Sidelines.App.Extensions;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Domain.Controls;
using Sidelines.App.DisplayManagerActions.Club;
using Sidelines.App.DisplayManagerUiCreator.Club;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Forms;
using Toolkit = Sidelines.App.Service.Toolkit;

namespace Sidelines.App.DisplayManager.Club
{
    /// <summary>
    /// Holds paired positive and negative flags, such as ...Met with ...NotMet and HasBonus with
    /// HasNoBonus, rather than relying on negation in the view. When there is no deal, both flags
    /// of a pair are false, so neither branch of the layout shows.
    /// </summary>
    public class DmAssistant : DmBase
    {
        /// <summary>
        /// Serialises the four data handlers (daily challenge, sponsor deal, assistant, club info)
        /// because they read and write overlapping fields. OnSmallViewDesired,
        /// ShowMoreInfoOnAssistants and external calls to
        /// UpdateShouldShowTerminateSponsorshipContractButton do not take it.
        /// </summary>
        private readonly object _lock = new object();
        private readonly AssistantActions _actions;
        private readonly AssistantUiCreator _uiCreator;

        /// <summary>
        /// Separates "deal info not received yet" from "received, and the club has no deal"
        /// (_currentSponsorshipContract null). The request, stack and termination flags all stay
        /// false until this is set.
        /// </summary>
        private bool _hasReceivedSponsorshipDealInfo;
        /// <summary>
        /// Last deal seen in OnSponsorDealChanged. It is null when the club has no deal and is read
        /// later by the Update helpers when other events fire.
        /// </summary>
        private SponsorDealVm _currentSponsorshipContract;
        private bool _shouldShowExistingSponsorshipContractStack;
        private bool _shouldShowNoSponsorshipContractStack;
        private bool _hasNotYetUnlockedSponsorshipContracts;
        private bool _canRequestNewContract;
        
        /// <summary>
        /// For each requirement the Met and NotMet fields are each computed directly from the deal.
        /// When the deal is null, both are false.
        /// </summary>
        private bool _contractIsBonusReqWinsMet;
        private bool _contractIsBonusReqWinsNotMet;
        private string _contractBonusWinsRequirementStatusText;
        private bool _contractBonusRequiresWins;
        
        private bool _contractBonusRequiresGoals;
        private bool _contractIsBonusReqGoalsMet;
        private bool _contractIsBonusReqGoalsNotMet;
        private string _contractBonusGoalsRequirementStatusText;
        
        private bool _contractBonusRequiresGoalDiff;
        private bool _contractIsBonusReqGoalDiffMet;
        private bool _contractIsBonusReqGoalDiffNotMet;
        private string _contractBonusGoalDiffRequirementStatusText;
        
        private bool _contractBonusWasNotMetInTime;
        private bool _contractCanKeepWorkingToGetBonus;
        private bool _contractCanClaimBonus;
        private bool _contractHasClaimedBonus;
        private bool _contractHasBonus;
        private bool _contractHasNoBonus;
        private bool _contractHasCashBonus;
        private bool _contractHasTokenBonus;
        private string _contractCashBonusText;
        private string _contractTokenBonusText;

        private string _contractCashPerWinText;
        private string _contractName;
        private string _contractStatusPrefix;
        private string _contractStatusValue;
        private Color _contractStatusColor;

        private bool _hasPlayedAnyGames;
        private bool _hasNotPlayedAnyGames;
        private bool _shouldShowAssistantActions;
        
        private bool _shouldShowTerminableLine;
        private bool _shouldShowTerminateSponsorshipContractButton;
        private string _terminableDateText;
        
        private string _foundPlayer1Name;
        private FormattedString _foundPlayer1PositionNameAndRatingRichText;
        private string _foundPlayer2Name;
        private FormattedString _foundPlayer2PositionNameAndRatingRichText;
        private string _scoutingReportText;
        private bool _shouldShowScoutingReportStack;
        private bool _hasOnlyPlayerOneReadyForSigning;
        private bool _hasOnlyPlayerTwoReadyForSigning;
        private bool _hasBothPlayersReadyForSigning;
        
        private string _assistantName;
        private string _assistantMissionWageText;
        private string _assistantRareChanceName;
        private string _assistantFindChanceName;
        private string _assistantNegotiationSkillText;
        private string _assistantCurrentStatusText;
        private string _assistantCurrentStatusIcon;

        private byte _divisionId;
        
        /// <summary>
        /// Starts true so the "more info" link is visible and the expanded info is hidden until
        /// ShowMoreInfoOnAssistants is called.
        /// </summary>
        private bool _shouldShowMoreInfoOnAssistantsLink = true;
        private bool _shouldShowMoreInfoOnAssistants;
        private bool _shouldShowHireAssistantStack;
        private bool _shouldShowMyAssistantStack;
        /// <summary>
        /// Set only by OnAssistantChanged from the assistant's found players. Either or both may be
        /// null.
        /// </summary>
        public PlayerVm FoundPlayer1 { get; private set; }
        public PlayerVm FoundPlayer2 { get; private set; }
        public int AssistantWage { get; private set; }
        public MyAssistantInfoVm AssistantData { get; private set; }
        public double AssistantFindChanceMp { get; private set; }
        /// <summary>
        /// These quest percentages fall back to 0 when no daily challenge info exists.
        /// </summary>
        public int QuestAccumulatedTokenPct { get; private set; }
        public double QuestAccumulatedCashPct { get; private set; }
        
        public bool HasReceivedDailyChallengeInfo { get; private set; }
        public int NumTokens { get; private set; }
        public long AvailableCash { get; private set; }
        public int NumPlayersInSquad { get; private set; }
        public int MaxNumPlayersInSquad { get; private set; }
        /// <summary>
        /// A private property without SetProperty, because nothing binds to it. OnUpdatedClubInfo
        /// writes it, and UpdateSponsorshipStacksProps reads it to gate both sponsorship stacks.
        /// </summary>
        bool HasUnlockedSponsorshipDeals { get; set; }
        public int NumScoutingDoubleFinds { get; private set; }
        public int NumScoutingMissionsRun { get; private set; }
        public int NumPlayersBoughtAtMarketplace { get; private set; }

        /// <summary>
        /// Actions and UI creator receive this instance so they can read its properties. The event
        /// delegates ignore the event arguments and just re-read Data.
        /// </summary>
        public DmAssistant()
        {
            _actions = new AssistantActions(this);
            _uiCreator = new AssistantUiCreator(this);
            
            Data.OnAssistantChanged += delegate { OnAssistantChanged(); };
            Data.OnClubInfoChanged += delegate { OnUpdatedClubInfo(); };
            Data.OnSponsorDealChanged += delegate { OnSponsorDealChanged(); };
            Data.OnDailyChallengeChanged += delegate { OnDailyChallengeChanged(); };
            Data.OnSmallViewDesired += delegate { OnSmallViewDesired(); };
        }

        /// <summary>
        /// Copies quest percentages, defaulting each to 0 when DailyChallenge is null.
        /// HasReceivedDailyChallengeInfo becomes true even for a null snapshot, since the event
        /// itself counts as receipt.
        /// </summary>
        private void OnDailyChallengeChanged()
        {
            lock (_lock)
            {
                var info = Data?.DailyChallenge;
                
                QuestAccumulatedCashPct = info?.QuestAccumulatedCashPct ?? 0;
                QuestAccumulatedTokenPct = info?.QuestAccumulatedTokenPct ?? 0;

                HasReceivedDailyChallengeInfo = true;
            }
        }

        /// <summary>
        /// Rebuilds every contract-related property from the current deal. It stores the deal first
        /// so the Update helpers at the end see it.
        /// </summary>
        private void OnSponsorDealChanged()
        {
            lock (_lock)
            {
                var sp = Data?.MySponsorDeal?.SponsorDeal;
                _currentSponsorshipContract = sp;
                _hasReceivedSponsorshipDealInfo = true;
                
                // Id is used as an index into DealNames only when it is in range. With 4 names, Id
                // 4 or more gives an empty name instead of an index error.
                ContractName = sp == null
                    ? string.Empty
                    : sp.Id >= SharedConsts.Sponsor.DealNames.Length
                        ? string.Empty
                        : SharedConsts.Sponsor.DealNames[sp.Id];
                
                // Three cases: expired, active, or no deal. With no deal, neither branch runs, so
                // the status prefix, value, colour and cash-per-win text keep their previous
                // values.
                if (sp?.IsExpired == true)
                {
                    ContractStatusPrefix = "Status";
                    ContractStatusValue = "Contract expired!";
                    ContractStatusColor = Domain.Styling.ColorRed;
                    ContractCashPerWinText = "0";
                }
                else if (sp?.IsExpired == false)
                {
                    ContractStatusPrefix = "Expires";
                    // Converts the deal's server UTC ticks to local time before formatting the
                    // expiry.
                    ContractStatusValue = Toolkit.ServerUtcTicksToLocalTime(sp.DealExpiryTimeUtcTicks).ShortDateTime();
                    ContractStatusColor = Domain.Styling.ColorWhite;
                    ContractCashPerWinText = sp.CashPerWin.ShortNum();
                }

                // HasBonus and HasNoBonus are both false when there is no deal, because
                // sp?.HasBonus == false is false for null.
                ContractHasBonus = sp?.HasBonus ?? false;
                ContractHasNoBonus = sp?.HasBonus == false;
                // Lifted comparison: a null deal gives null > 0, which is false, so no cash or
                // token bonus shows without a deal.
                ContractHasCashBonus = sp?.CashOnBonusAchieved > 0;
                ContractHasTokenBonus = sp?.TokensOnBonusAchieved > 0;
                ContractCashBonusText = (sp?.CashOnBonusAchieved ?? 0).ShortNum();
                ContractTokenBonusText = (sp?.TokensOnBonusAchieved ?? 0).ToString();
                
                // These three bonus states are mutually exclusive for a deal with a bonus. An
                // unclaimed bonus that cannot be claimed is "not met in time" if the deal has
                // expired, or "keep working" if not. ContractCanClaimBonus covers a claimable,
                // unclaimed bonus whether or not the deal is expired.
                ContractBonusWasNotMetInTime = sp != null && sp.HasBonus && !sp.HasClaimedBonus && !sp.CanClaimBonus && sp.IsExpired;
                ContractCanKeepWorkingToGetBonus = sp != null && sp.HasBonus && !sp.HasClaimedBonus && !sp.CanClaimBonus && !sp.IsExpired;
                ContractCanClaimBonus = sp != null && sp.CanClaimBonus && !sp.HasClaimedBonus;
                ContractHasClaimedBonus = sp?.HasClaimedBonus ?? false;

                // Example: 3 wins against a requirement of 5 gives RequiresWins true, NotMet true
                // and the text "3 of 5 wins". With a requirement of 0, Met is always true (0 >= 0)
                // and RequiresWins is false.
                ContractBonusRequiresWins = sp?.BonusRequirementNumWins > 0;
                ContractIsBonusReqWinsMet = sp != null && (sp.NumGamesWonWithDeal >= sp.BonusRequirementNumWins);
                ContractIsBonusReqWinsNotMet = sp != null && sp.NumGamesWonWithDeal < sp.BonusRequirementNumWins;
                ContractBonusWinsRequirementStatusText = sp == null
                    ? string.Empty
                    : sp.NumGamesWonWithDeal.NiceNumber() + " of " + sp.BonusRequirementNumWins.NiceNumber() + " wins";

                // Same pattern as wins. Example: 4 goals against 10 gives NotMet true and "4 of 10
                // goals scored".
                ContractBonusRequiresGoals = sp?.BonusRequirementNumGoals > 0;
                ContractIsBonusReqGoalsMet = sp != null && (sp.NumGoalsScoredWithDeal >= sp.BonusRequirementNumGoals);
                ContractIsBonusReqGoalsNotMet = sp != null && sp.NumGoalsScoredWithDeal < sp.BonusRequirementNumGoals;
                ContractBonusGoalsRequirementStatusText = sp == null
                    ? string.Empty
                    : sp.NumGoalsScoredWithDeal.NiceNumber() + " of " + sp.BonusRequirementNumGoals.NiceNumber() + " goals scored";

                // Goal difference is scored minus conceded, for example 7 - 4 = 3. A requirement
                // of 5 then makes NotMet true, and both numbers are formatted with
                // NiceWithPlusOrMinus.
                var currentGoalDiff = sp == null ? 0 : sp.NumGoalsScoredWithDeal - sp.NumGoalsConcededWithDeal;
                // A goal-difference requirement counts whenever it differs from the
                // NoGoalDiffRequirement constant, not only when it is positive.
                ContractBonusRequiresGoalDiff = sp != null && sp.BonusRequirementGoalDiff != SharedConsts.Sponsor.NoGoalDiffRequirement;
                ContractIsBonusReqGoalDiffMet = sp != null && (currentGoalDiff >= sp.BonusRequirementGoalDiff);
                ContractIsBonusReqGoalDiffNotMet = sp != null && currentGoalDiff < sp.BonusRequirementGoalDiff;
                ContractBonusGoalDiffRequirementStatusText = sp == null
                    ? string.Empty
                    : currentGoalDiff.NiceWithPlusOrMinus() + " of " + sp.BonusRequirementGoalDiff.NiceWithPlusOrMinus() + " goal difference";

                // These helpers read _currentSponsorshipContract and
                // _hasReceivedSponsorshipDealInfo, so they must run after both are assigned above.
                UpdateCanRequestNewContract();
                UpdateSponsorshipStacksProps();
                UpdateTerminableStuff();
                UpdateShouldShowTerminateSponsorshipContractButton();
            }
        }

        /// <summary>
        /// Needs both deal info and an assistant. After that it is true when there is no deal, or
        /// when the deal has expired with no bonus left to claim. Example: expired, HasBonus,
        /// CanClaimBonus and not claimed gives false, so the bonus must be claimed first. Callers
        /// hold _lock.
        /// </summary>
        private void UpdateCanRequestNewContract()
        {
            if (!_hasReceivedSponsorshipDealInfo || AssistantData?.Assistant == null)
            {
                CanRequestNewContract = false;
                return;
            }
            
            var sp = _currentSponsorshipContract;
            CanRequestNewContract = sp == null || (sp.IsExpired && (sp.HasClaimedBonus || !sp.CanClaimBonus || !sp.HasBonus));
        }

        /// <summary>
        /// The no-deal stack also requires an assistant; the existing-deal stack does not. Both
        /// stay false until deals are unlocked and deal info has arrived. Because
        /// _currentSponsorshipContract is either null or not, at most one shows.
        /// </summary>
        private void UpdateSponsorshipStacksProps()
        {
            ShouldShowNoSponsorshipStack = HasUnlockedSponsorshipDeals && AssistantData?.Assistant != null && _hasReceivedSponsorshipDealInfo && _currentSponsorshipContract == null;
            ShouldShowExistingSponsorshipContractStack = HasUnlockedSponsorshipDeals && _hasReceivedSponsorshipDealInfo && _currentSponsorshipContract != null;
        }

        /// <summary>
        /// Status priority is: on a mission, then awaiting feedback on found players, then failed
        /// search, then idle. The first matching branch sets both icon and text.
        /// </summary>
        private void OnAssistantChanged()
        {
            lock (_lock)
            {
                var ass = Data?.MyAssistant;
                var key = ass?.Assistant;
                
                // With no assistant data, the numbers fall back to 0 and the names to empty
                // strings.
                AssistantData = ass;
                AssistantWage = key?.Salary ?? 0;
                AssistantFindChanceMp = key?.FindChanceMp ?? 0;
                AssistantName = key?.Name ?? string.Empty;
                AssistantRareChanceName = key?.RareChanceName ?? string.Empty;
                AssistantFindChanceName = key?.FindChanceName ?? string.Empty;
                AssistantMissionWageText = (key?.Salary ?? 0).ShortNum();
                AssistantNegotiationSkillText = (key?.NegotiatingSkill ?? 0).NiceNumber();
                
                if (ass?.IsOnAMission == true)
                {
                    AssistantCurrentStatusIcon = "clock";
                    // The shown finish time is the server finish time converted to local time plus
                    // 5 seconds.
                    AssistantCurrentStatusText = "On a mission until " + Toolkit.ServerUtcTicksToLocalTime(ass.MissionFinishTimeUtcTicks).AddSeconds(5).ShortDateTime();
                }
                else if (ass?.FoundPlayer != null || ass?.FoundPlayer2 != null)
                {
                    AssistantCurrentStatusIcon = "comment-dots";
                    AssistantCurrentStatusText = "Awaiting your feedback";
                }
                else if (ass?.FoundNoPlayer == true)
                {
                    AssistantCurrentStatusIcon = "grimace";
                    // If Assistant is null, the ?. chain skips Name.FirstWord() entirely, and
                    // concatenating null gives " has failed you. He's ready to retry." with no
                    // name.
                    AssistantCurrentStatusText = ass.Assistant?.Name.FirstWord()+" has failed you. He's ready to retry.";
                }
                else
                {
                    AssistantCurrentStatusIcon = "couch";
                    AssistantCurrentStatusText = ass?.Assistant?.Name.FirstWord()+" is chilling...";
                }

                FoundPlayer1 = ass?.FoundPlayer;
                FoundPlayer2 = ass?.FoundPlayer2;
                // With no assistant data, IsOnAMission == false compares null to false and is
                // false, so the report is hidden.
                ShouldShowScoutingReportStack = ass?.IsOnAMission == false && (FoundPlayer1 != null || FoundPlayer2 != null);
                
                if (ShouldShowScoutingReportStack)
                {
                    // Inside this branch at least one player is non-null, so the count is 2 only
                    // when both are present. Example: only FoundPlayer2 gives 1 and sets
                    // HasOnlyPlayerTwoReadyForSigning.
                    var numPlayersFound = FoundPlayer1 != null && FoundPlayer2 != null ? 2 : 1;
                    HasOnlyPlayerOneReadyForSigning = numPlayersFound == 1 && FoundPlayer1 != null;
                    HasOnlyPlayerTwoReadyForSigning = numPlayersFound == 1 && FoundPlayer2 != null;
                    HasBothPlayersReadyForSigning = numPlayersFound == 2;
                    ScoutingReportText = ass?.Assistant?.Name.FirstWord()+" has found " + (numPlayersFound == 2 ? "two players" : "a player") + " to consider!";

                    // Names and rich texts are refreshed only while the report shows. In the else
                    // branch they keep their previous values, and only the readiness flags are
                    // cleared.
                    FoundPlayer1Name = FoundPlayer1?.FullName ?? string.Empty;
                    FoundPlayer1PositionNameAndRatingRichText = FoundPlayer1 == null ? new FormattedString() : BuildPositionAndRatingRichText(FoundPlayer1);
                    
                    FoundPlayer2Name = FoundPlayer2?.FullName ?? string.Empty;
                    FoundPlayer2PositionNameAndRatingRichText = FoundPlayer2 == null ? new FormattedString() : BuildPositionAndRatingRichText(FoundPlayer2);
                }
                else
                {
                    HasOnlyPlayerOneReadyForSigning = false;
                    HasOnlyPlayerTwoReadyForSigning = false;
                    HasBothPlayersReadyForSigning = false;
                }
                
                // Actions show only for an assistant that is idle, with no pending found players.
                // Null assistant data gives false, for the same reason as above.
                ShouldShowAssistantActions = ass?.IsOnAMission == false && FoundPlayer1 == null && FoundPlayer2 == null;
                
                // Assistant presence gates CanRequestNewContract and the no-deal stack, so both
                // are recomputed here too.
                UpdateCanRequestNewContract();
                UpdateSponsorshipStacksProps();
            }
        }

        /// <summary>
        /// Builds the position spans from the player's four role percentages and position id,
        /// styles them at size 15 in white, then appends the rating in cream. The result is the
        /// FormattedText of a label made from those spans.
        /// </summary>
        private FormattedString BuildPositionAndRatingRichText(PlayerVm player)
        {
            var spans = PlayerViewBuilder.PositionNameSpansMultiRole(player.GkPct, player.DefPct, player.MidPct, player.AttPct, player.PositionId, 2);
            spans.ForEach(s => s.FontSize(15).Color(Domain.Styling.ColorWhite));
            // A space followed by a non-breaking space separates the position text from the
            // rating. DmCustomRating.CustomRatingOrDefault supplies the rating.
            spans.Add(Span(" \u00A0" + DmCustomRating.CustomRatingOrDefault(player)).Cream());
            
            return LabelFromSpans(spans.ToArray()).FormattedText;
        }

        /// <summary>
        /// Copies club figures and re-derives the assistant, games and sponsorship-unlock flags.
        /// </summary>
        private void OnUpdatedClubInfo()
        {
            lock (_lock)
            {
                var clubInfo = Data?.ClubInfo;
                // A missing club, or an empty manager name, returns without touching anything, so
                // every property keeps its previous value.
                if (clubInfo == null || clubInfo.ManagerName.IsEmpty()) return;

                DivisionId = clubInfo.DivisionId;
                
                NumPlayersInSquad = clubInfo.NumPlayersInSquad;
                MaxNumPlayersInSquad = clubInfo.MaxNumPlayersInSquad;
                NumScoutingMissionsRun = clubInfo.NumScoutingMissionsRun;
                NumScoutingDoubleFinds = clubInfo.NumScoutingDoubleFinds;
                NumPlayersBoughtAtMarketplace = clubInfo.NumPlayersBoughtAtMarketplace;
                
                // Example: TotalWages 1,000 × NumReservedWages 3 reserves 3,000, so CashRaw 10,000
                // gives AvailableCash 7,000. It goes negative when reserved wages exceed cash.
                var reservedWages = clubInfo.TotalWages * clubInfo.NumReservedWages;
                AvailableCash = clubInfo.CashRaw - reservedWages;
                NumTokens = clubInfo.NumTokens;

                // These two complementary tests make exactly one of the two stacks visible for any
                // integer id.
                ShouldShowMyAssistantStack = clubInfo.AssistantId > 0;
                ShouldShowHireAssistantStack = clubInfo.AssistantId < 1;
            
                HasPlayedAnyGames = clubInfo.NumGamesPlayed > 0;
                HasNotPlayedAnyGames = clubInfo.NumGamesPlayed < 1;

                // HasUnlockedSponsorshipDeals must be set before UpdateSponsorshipStacksProps
                // below, which reads it.
                HasUnlockedSponsorshipDeals = clubInfo.HasUnlockedSponsorshipDeals;
                HasNotYetUnlockedSponsorshipContracts = !clubInfo.HasUnlockedSponsorshipDeals;
                
                UpdateCanRequestNewContract();
                UpdateSponsorshipStacksProps();
            }
        }

        /// <summary>
        /// The line shows only for a known, unexpired deal whose earliest termination time is set
        /// (&gt; 0) and falls strictly before its expiry. TerminableDateText is updated only when
        /// the line shows; otherwise it keeps its last value.
        /// </summary>
        private void UpdateTerminableStuff()
        {
            ShouldShowTerminableLine = _hasReceivedSponsorshipDealInfo && _currentSponsorshipContract != null && 
                                       !_currentSponsorshipContract.IsExpired && _currentSponsorshipContract.EarliestTerminationTimeUtcTicks > 0 && 
                                       _currentSponsorshipContract.EarliestTerminationTimeUtcTicks < _currentSponsorshipContract.DealExpiryTimeUtcTicks;
            
            if (_currentSponsorshipContract != null && ShouldShowTerminableLine)
            {
                TerminableDateText = Toolkit.ServerUtcTicksToLocalTime(_currentSponsorshipContract.EarliestTerminationTimeUtcTicks).ShortDateTime();
            }
        }

        /// <summary>
        /// Same conditions as the terminable line, plus the earliest termination time must already
        /// be probably past by server time, with 5 passed to the Toolkit check. Because the result
        /// depends on the clock, this is public so it can be re-run without a new deal event; such
        /// calls do not take _lock.
        /// </summary>
        public void UpdateShouldShowTerminateSponsorshipContractButton()
        {
            ShouldShowTerminateSponsorshipContractButton = _hasReceivedSponsorshipDealInfo && _currentSponsorshipContract != null &&
                                                           !_currentSponsorshipContract.IsExpired &&
                                                           _currentSponsorshipContract.EarliestTerminationTimeUtcTicks > 0 && 
                                                           _currentSponsorshipContract.EarliestTerminationTimeUtcTicks < _currentSponsorshipContract.DealExpiryTimeUtcTicks &&
                                                           Toolkit.IsServerTimeUtcProbablyInThePast(_currentSponsorshipContract.EarliestTerminationTimeUtcTicks, 5);
        }

        /// <summary>
        /// Collapses the extra assistant info and brings back the link to expand it again.
        /// </summary>
        private void OnSmallViewDesired()
        {
            ShouldShowMoreInfoOnAssistants = false;
            ShouldShowMoreInfoOnAssistantsLink = true;
        }
        
        /// <summary>
        /// The reverse of OnSmallViewDesired: shows the info and hides the link that opened it.
        /// </summary>
        public void ShowMoreInfoOnAssistants()
        {
            ShouldShowMoreInfoOnAssistants = true;
            ShouldShowMoreInfoOnAssistantsLink = false;
        }
        
        /// <summary>
        /// Each factory delegates to AssistantUiCreator. The ones whose views have buttons also
        /// pass _actions.
        /// </summary>
        public View CreateHireAssistantStack() { return _uiCreator.CreateHireAssistantStack(); }
        public View CreateMyAssistantStack() { return _uiCreator.CreateMyAssistantStack(_actions); }
        public View CreateScoutingReportStack() { return _uiCreator.CreateScoutingReportStack(_actions); }
        public View NoSponsorshipStack() { return _uiCreator.NoSponsorshipStack(_actions); }
        public View CreateExistingSponsorshipStack() { return _uiCreator.CreateSponsorshipStack(_actions); }
        /// <summary>
        /// Delegates to FeatureNotUnlockedAsync with a selector for WillUnlockSponsorship and
        /// false.
        /// </summary>
        public async Task<ElroFenGrid> CreateSponsorshipNotUnlockedStackAsync() { return await FeatureNotUnlockedAsync(x => x.WillUnlockSponsorship, false); }

        public void ViewAssistantsForHire()
        {
            // The actions receive the UI creator so they can build the hire list view.
            _actions.ViewAssistantsForHire(_uiCreator);
        }

        /// <summary>
        /// Every bindable property below is a plain field wrapper whose setter goes through
        /// SetProperty. The handlers above are their only writers.
        /// </summary>
        public bool ShouldShowExistingSponsorshipContractStack
        {
            get { return _shouldShowExistingSponsorshipContractStack; }
            set { SetProperty(ref _shouldShowExistingSponsorshipContractStack, value); }
        }
        
        /// <summary>
        /// Backed by _shouldShowNoSponsorshipContractStack. It is true only when deals are
        /// unlocked, an assistant exists, deal info has arrived and there is no deal.
        /// </summary>
        public bool ShouldShowNoSponsorshipStack
        {
            get { return _shouldShowNoSponsorshipContractStack; }
            set { SetProperty(ref _shouldShowNoSponsorshipContractStack, value); }
        }

        /// <summary>
        /// Set from club info as the negation of HasUnlockedSponsorshipDeals, which makes a
        /// separate binding possible.
        /// </summary>
        public bool HasNotYetUnlockedSponsorshipContracts
        {
            get { return _hasNotYetUnlockedSponsorshipContracts; }
            set { SetProperty(ref _hasNotYetUnlockedSponsorshipContracts, value); }
        }

        public bool CanRequestNewContract
        {
            get { return _canRequestNewContract; }
            set { SetProperty(ref _canRequestNewContract, value); }
        }

        public bool ContractIsBonusReqWinsMet
        {
            get { return _contractIsBonusReqWinsMet; }
            set { SetProperty(ref _contractIsBonusReqWinsMet, value); }
        }

        /// <summary>
        /// Not the negation of ContractIsBonusReqWinsMet: both are false when there is no deal.
        /// </summary>
        public bool ContractIsBonusReqWinsNotMet
        {
            get { return _contractIsBonusReqWinsNotMet; }
            set { SetProperty(ref _contractIsBonusReqWinsNotMet, value); }
        }

        public string ContractBonusWinsRequirementStatusText
        {
            get { return _contractBonusWinsRequirementStatusText; }
            set { SetProperty(ref _contractBonusWinsRequirementStatusText, value); }
        }
        
        public bool ContractBonusRequiresWins
        {
            get { return _contractBonusRequiresWins; }
            set { SetProperty(ref _contractBonusRequiresWins, value); }
        }

        public bool ContractBonusRequiresGoals
        {
            get { return _contractBonusRequiresGoals; }
            set { SetProperty(ref _contractBonusRequiresGoals, value); }
        }
        
        public bool ContractIsBonusReqGoalsMet
        {
            get { return _contractIsBonusReqGoalsMet; }
            set { SetProperty(ref _contractIsBonusReqGoalsMet, value); }
        }

        public bool ContractIsBonusReqGoalsNotMet
        {
            get { return _contractIsBonusReqGoalsNotMet; }
            set { SetProperty(ref _contractIsBonusReqGoalsNotMet, value); }
        }

        public string ContractBonusGoalsRequirementStatusText
        {
            get { return _contractBonusGoalsRequirementStatusText; }
            set { SetProperty(ref _contractBonusGoalsRequirementStatusText, value); }
        }

        public bool ContractBonusRequiresGoalDiff
        {
            get { return _contractBonusRequiresGoalDiff; }
            set { SetProperty(ref _contractBonusRequiresGoalDiff, value); }
        }
        
        public bool ContractIsBonusReqGoalDiffMet
        {
            get { return _contractIsBonusReqGoalDiffMet; }
            set { SetProperty(ref _contractIsBonusReqGoalDiffMet, value); }
        }

        public bool ContractIsBonusReqGoalDiffNotMet
        {
            get { return _contractIsBonusReqGoalDiffNotMet; }
            set { SetProperty(ref _contractIsBonusReqGoalDiffNotMet, value); }
        }

        public string ContractBonusGoalDiffRequirementStatusText
        {
            get { return _contractBonusGoalDiffRequirementStatusText; }
            set { SetProperty(ref _contractBonusGoalDiffRequirementStatusText, value); }
        }

        /// <summary>
        /// One of the three exclusive bonus states computed in OnSponsorDealChanged.
        /// </summary>
        public bool ContractBonusWasNotMetInTime
        {
            get { return _contractBonusWasNotMetInTime; }
            set { SetProperty(ref _contractBonusWasNotMetInTime, value); }
        }
        
        public bool ContractCanKeepWorkingToGetBonus
        {
            get { return _contractCanKeepWorkingToGetBonus; }
            set { SetProperty(ref _contractCanKeepWorkingToGetBonus, value); }
        }

        public bool ContractCanClaimBonus
        {
            get { return _contractCanClaimBonus; }
            set { SetProperty(ref _contractCanClaimBonus, value); }
        }

        public bool ContractHasClaimedBonus
        {
            get { return _contractHasClaimedBonus; }
            set { SetProperty(ref _contractHasClaimedBonus, value); }
        }

        public bool ContractHasBonus
        {
            get { return _contractHasBonus; }
            set { SetProperty(ref _contractHasBonus, value); }
        }

        /// <summary>
        /// Both this and ContractHasBonus are false when no deal exists.
        /// </summary>
        public bool ContractHasNoBonus
        {
            get { return _contractHasNoBonus; }
            set { SetProperty(ref _contractHasNoBonus, value); }
        }

        public bool ContractHasCashBonus
        {
            get { return _contractHasCashBonus; }
            set { SetProperty(ref _contractHasCashBonus, value); }
        }

        public bool ContractHasTokenBonus
        {
            get { return _contractHasTokenBonus; }
            set { SetProperty(ref _contractHasTokenBonus, value); }
        }

        public string ContractCashBonusText
        {
            get { return _contractCashBonusText; }
            set { SetProperty(ref _contractCashBonusText, value); }
        }

        public string ContractTokenBonusText
        {
            get { return _contractTokenBonusText; }
            set { SetProperty(ref _contractTokenBonusText, value); }
        }

        public string ContractCashPerWinText
        {
            get { return _contractCashPerWinText; }
            set { SetProperty(ref _contractCashPerWinText, value); }
        }

        public string ContractName
        {
            get { return _contractName; }
            set { SetProperty(ref _contractName, value); }
        }

        public string ContractStatusPrefix
        {
            get { return _contractStatusPrefix; }
            set { SetProperty(ref _contractStatusPrefix, value); }
        }

        public string ContractStatusValue
        {
            get { return _contractStatusValue; }
            set { SetProperty(ref _contractStatusValue, value); }
        }

        /// <summary>
        /// Red for an expired deal and white for an active one. It stays unchanged when there is no
        /// deal.
        /// </summary>
        public Color ContractStatusColor
        {
            get { return _contractStatusColor; }
            set { SetProperty(ref _contractStatusColor, value); }
        }

        public bool HasPlayedAnyGames
        {
            get { return _hasPlayedAnyGames; }
            set { SetProperty(ref _hasPlayedAnyGames, value); }
        }
    
        /// <summary>
        /// HasPlayedAnyGames uses &gt; 0 and this uses &lt; 1, so for any integer count exactly one
        /// of them is true.
        /// </summary>
        public bool HasNotPlayedAnyGames
        {
            get { return _hasNotPlayedAnyGames; }
            set { SetProperty(ref _hasNotPlayedAnyGames, value); }
        }

        public bool ShouldShowAssistantActions
        {
            get { return _shouldShowAssistantActions; }
            set { SetProperty(ref _shouldShowAssistantActions, value); }
        }
        
        /// <summary>
        /// Written only by UpdateTerminableStuff, so it changes only on sponsor deal events.
        /// </summary>
        public bool ShouldShowTerminableLine
        {
            get { return _shouldShowTerminableLine; }
            set { SetProperty(ref _shouldShowTerminableLine, value); }
        }
        
        /// <summary>
        /// Written by UpdateShouldShowTerminateSponsorshipContractButton, which may also be called
        /// from outside this class.
        /// </summary>
        public bool ShouldShowTerminateSponsorshipContractButton
        {
            get { return _shouldShowTerminateSponsorshipContractButton; }
            set { SetProperty(ref _shouldShowTerminateSponsorshipContractButton, value); }
        }
        
        /// <summary>
        /// Holds the local-time earliest termination date. It is left stale when the terminable
        /// line is hidden.
        /// </summary>
        public string TerminableDateText
        {
            get { return _terminableDateText; }
            set { SetProperty(ref _terminableDateText, value); }
        }

        public string FoundPlayer1Name
        {
            get { return _foundPlayer1Name; }
            set { SetProperty(ref _foundPlayer1Name, value); }
        }

        public FormattedString FoundPlayer1PositionNameAndRatingRichText
        {
            get { return _foundPlayer1PositionNameAndRatingRichText; }
            set { SetProperty(ref _foundPlayer1PositionNameAndRatingRichText, value); }
        }

        public string FoundPlayer2Name
        {
            get { return _foundPlayer2Name; }
            set { SetProperty(ref _foundPlayer2Name, value); }
        }

        public FormattedString FoundPlayer2PositionNameAndRatingRichText
        {
            get { return _foundPlayer2PositionNameAndRatingRichText; }
            set { SetProperty(ref _foundPlayer2PositionNameAndRatingRichText, value); }
        }
        
        public string ScoutingReportText
        {
            get { return _scoutingReportText; }
            set { SetProperty(ref _scoutingReportText, value); }
        }

        /// <summary>
        /// Requires assistant data that is not on a mission, plus at least one found player.
        /// </summary>
        public bool ShouldShowScoutingReportStack
        {
            get { return _shouldShowScoutingReportStack; }
            set { SetProperty(ref _shouldShowScoutingReportStack, value); }
        }

        public bool HasOnlyPlayerOneReadyForSigning
        {
            get { return _hasOnlyPlayerOneReadyForSigning; }
            set { SetProperty(ref _hasOnlyPlayerOneReadyForSigning, value); }
        }

        public bool HasOnlyPlayerTwoReadyForSigning
        {
            get { return _hasOnlyPlayerTwoReadyForSigning; }
            set { SetProperty(ref _hasOnlyPlayerTwoReadyForSigning, value); }
        }
        
        /// <summary>
        /// Exactly one of the three readiness flags is true while the scouting report shows. All
        /// three are false otherwise.
        /// </summary>
        public bool HasBothPlayersReadyForSigning
        {
            get { return _hasBothPlayersReadyForSigning; }
            set { SetProperty(ref _hasBothPlayersReadyForSigning, value); }
        }
        
        public string AssistantName
        {
            get { return _assistantName; }
            set { SetProperty(ref _assistantName, value); }
        }

        public string AssistantMissionWageText
        {
            get { return _assistantMissionWageText; }
            set { SetProperty(ref _assistantMissionWageText, value); }
        }

        public string AssistantRareChanceName
        {
            get { return _assistantRareChanceName; }
            set { SetProperty(ref _assistantRareChanceName, value); }
        }

        public string AssistantFindChanceName
        {
            get { return _assistantFindChanceName; }
            set { SetProperty(ref _assistantFindChanceName, value); }
        }

        public string AssistantNegotiationSkillText
        {
            get { return _assistantNegotiationSkillText; }
            set { SetProperty(ref _assistantNegotiationSkillText, value); }
        }

        /// <summary>
        /// Paired with AssistantCurrentStatusIcon; both are always set together by the same status
        /// branch.
        /// </summary>
        public string AssistantCurrentStatusText
        {
            get { return _assistantCurrentStatusText; }
            set { SetProperty(ref _assistantCurrentStatusText, value); }
        }

        public string AssistantCurrentStatusIcon
        {
            get { return _assistantCurrentStatusIcon; }
            set { SetProperty(ref _assistantCurrentStatusIcon, value); }
        }

        /// <summary>
        /// Updated only from club info that has a non-empty manager name.
        /// </summary>
        public byte DivisionId
        {
            get { return _divisionId; }
            set { SetProperty(ref _divisionId, value); }
        }

        /// <summary>
        /// The only flag with a true default, so the link shows before any interaction.
        /// </summary>
        public bool ShouldShowMoreInfoOnAssistantsLink
        {
            get { return _shouldShowMoreInfoOnAssistantsLink; }
            set { SetProperty(ref _shouldShowMoreInfoOnAssistantsLink, value); }
        }

        public bool ShouldShowMoreInfoOnAssistants
        {
            get { return _shouldShowMoreInfoOnAssistants; }
            set { SetProperty(ref _shouldShowMoreInfoOnAssistants, value); }
        }

        public bool ShouldShowHireAssistantStack
        {
            get { return _shouldShowHireAssistantStack; }
            set { SetProperty(ref _shouldShowHireAssistantStack, value); }
        }

        public bool ShouldShowMyAssistantStack
        {
            get { return _shouldShowMyAssistantStack; }
            set { SetProperty(ref _shouldShowMyAssistantStack, value); }
        }
    }
}
