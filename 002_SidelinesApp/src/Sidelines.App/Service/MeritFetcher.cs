/*
 * Builds merit data for the current club and turns it into view models and Xamarin.Forms layouts.
 * When club info changes and loads successfully, it builds a merit list and three lookup
 * dictionaries from a MeritCreator seeded with the club's base reward size, and adjusts each
 * merit's cash reward for the club's division. The public async methods first wait on the loaded
 * flag through App.Toolkit.WaitFor. They then turn definitions into MeritVm objects through
 * GetMeritAsync, which reads club progress and the claimed-ID set (or a caller-supplied set) and
 * asks CanClaimAsync whether the merit can be claimed. Once built, the tables are reused for later
 * club-info changes, and a static lock serializes the build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Sidelines.App.Domain;
using static Sidelines.App.Domain.Styling;
using Sidelines.App.Extensions;
using Sidelines.App.Page;
using Sidelines.App.Page.Base;
using Sidelines.ViewModels;
using Sidelines.App.Domain.Controls;
using Sidelines.Shared;

namespace Sidelines.App.Service
{
    public class MeritFetcher: ElroFenContentPage
    {
        /// <summary>
        /// Snapshot of the last club info that loaded successfully; later reads of progress data
        /// and the tournament-invite flag use it.
        /// </summary>
        private ClubInfoVm _clubInfo;

        /// <summary>
        /// Static, so builds in every instance of this class share one lock and run one at a time.
        /// </summary>
        private static readonly object MeritDataLoadingLock = new object();
        /// <summary>
        /// Set only after the list and all three dictionaries are filled; the WaitFor calls below
        /// poll this flag.
        /// </summary>
        private bool _isMeritDataLoaded;
        private List<MeritSeries> _meritSeries;
        /// <summary>
        /// Maps each merit ID to its owning series, so a merit can be resolved to its series in one
        /// lookup.
        /// </summary>
        private Dictionary<int, MeritSeries> _meritIdSeriesDict;
        /// <summary>
        /// Maps each merit ID to its definition, whose RewardCash has already been division-boosted
        /// during the build.
        /// </summary>
        private Dictionary<int, MeritDefinition> _meritIdMeritDefinitionDict;
        /// <summary>
        /// Maps series ID to series; requirement checks use it because requirements point at
        /// series, not at merits.
        /// </summary>
        private Dictionary<int, MeritSeries> _meritSeriesIdToMeritSeriesDict;

        public MeritFetcher() : base(true, false)
        {
            Data.OnClubInfoChanged += (sender, args) =>
            {
                OnClubInfoChanged();
            };
        }

        private void OnClubInfoChanged()
        {
            // A missing or failed club info is ignored and leaves the previous snapshot in place.
            if (Data.ClubInfo?.ResultCode != ResultCode.Success)
            {
                return;
            }

            // The snapshot is refreshed before the loaded check, so progress reads see fresh club
            // data even after the tables are built.
            _clubInfo = Data.ClubInfo;
            // Quick exit without the lock; the same test is repeated inside the lock in case
            // another build finished meanwhile.
            if (_isMeritDataLoaded && _meritSeries.HasItems())
            {
                return;
            }

            lock (MeritDataLoadingLock)
            {
                if (_isMeritDataLoaded && _meritSeries.HasItems())
                {
                    return;
                }
                if (_clubInfo.BaseRewardSize < 1)
                {
                    // Data is not available yet
                    // Do not set _isMeritDataLoaded = true
                    return;
                }

                // Fresh dictionaries on each build attempt, so a build that threw partway does not
                // leave duplicates for the next attempt.
                _meritIdSeriesDict = new Dictionary<int, MeritSeries>();
                _meritSeriesIdToMeritSeriesDict = new Dictionary<int, MeritSeries>();
                _meritIdMeritDefinitionDict = new Dictionary<int, MeritDefinition>();
                // Series with null MeritDefinitions are dropped here, so the loops below can
                // enumerate definitions directly.
                _meritSeries = (new MeritCreator(_clubInfo.BaseRewardSize).MeritSeries.Where(m => m.MeritDefinitions != null).ToList());
                foreach (var series in _meritSeries)
                {
                    if (series == null)
                    {
                        continue;
                    }
                    // Dictionary.Add throws on a duplicate series or merit ID; the flag then stays
                    // false and a later club-info change retries the build.
                    _meritSeriesIdToMeritSeriesDict.Add(series.SeriesId, series);
                    foreach (var merit in series.MeritDefinitions)
                    {
                        if (merit == null)
                        {
                            continue;
                        }
                        // The division used comes from the club info at build time; later division
                        // changes do not rebuild, because the loaded flag stays set.
                        var newRewardCash = FormulaService.GetDivisionBoostedMeritCashReward(
                            disableDivisionRewardBoost: series.DisableDivisionRewardBoost,
                            isMeritRepeatable: series.IsRepeatable,
                            numMeritsInSeries: series.MeritDefinitions.Count,
                            baseMeritRewardCash: merit.RewardCash,
                            claimingManagerDivisionId: _clubInfo.DivisionId);
                        // Overwrites the definition's cash in place, so every later view model
                        // carries the boosted amount.
                        merit.RewardCash = newRewardCash;
                        _meritIdSeriesDict.Add(merit.Id, series);
                        _meritIdMeritDefinitionDict.Add(merit.Id, merit);
                    }
                }
                _isMeritDataLoaded = true;
            }
        }

        /// <summary>
        /// Falls back to an empty set, so lookups never see null; a new empty set is created on
        /// each access.
        /// </summary>
        private HashSet<int> ClaimedMeritIds => App.Toolkit?.ClaimedMeritIds ?? new HashSet<int>();

        /// <summary>
        /// Counts non-repeatable merit definitions and how many of them are claimed. For example, a
        /// series of three non-repeatable ranks where only the first is claimed gives (3, 1).
        /// </summary>
        public async Task<(int numRanksAvailable, int numRanksClaimed)> GetNumMeritRanksAvailableAndClaimedAsync()
        {
            await App.Toolkit.WaitFor(
                condition: () => _isMeritDataLoaded,
                "GetMeritsAsync loading of merit data");
            // The wait can end without a build, so the flag is checked again before touching the
            // list.
            if (!_isMeritDataLoaded)
            {
                return (0, 0);
            }

            var numRanksAvailable = 0;
            var numRanksClaimed = 0;
            foreach (var series in _meritSeries)
            {
                if (series == null)
                {
                    continue;
                }
                foreach (var o in series.MeritDefinitions ?? new List<MeritDefinition>())
                {
                    if (o == null)
                    {
                        continue;
                    }
                    var merit = await GetMeritAsync(o.Id);
                    if (merit == null || merit.IsRepeatable)
                    {
                        continue;
                    }

                    numRanksAvailable++;
                    if (merit.IsClaimed)
                    {
                        numRanksClaimed++;
                    }
                }
            }

            return (numRanksAvailable, numRanksClaimed);
        }

        /// <summary>
        /// Returns the merits to display. listCompleted switches between the completed view and the
        /// in-progress view. customMeritsToUse replaces the global claimed-ID set throughout.
        /// </summary>
        public async Task<List<MeritVm>> GetMeritsAsync(bool listCompleted = false, bool includeClaimed = false, HashSet<int> customMeritsToUse = null)
        {
            await App.Toolkit.WaitFor(
                condition: () => _isMeritDataLoaded,
                "GetMeritsAsync loading of merit data");
            if (!_isMeritDataLoaded)
            {
                return new List<MeritVm>();
            }

            var meritList = new List<MeritVm>();
            var includedUnclaimableSeriesIds = new HashSet<int>();
            foreach (var series in _meritSeries)
            {
                if (series == null)
                {
                    continue;
                }
                foreach (var o in series.MeritDefinitions ?? new List<MeritDefinition>())
                {
                    if (o == null)
                    {
                        continue;
                    }
                    // Claimed merits are skipped before the costlier view-model build unless
                    // includeClaimed is set.
                    if (!includeClaimed && (customMeritsToUse ?? ClaimedMeritIds).Contains(o.Id))
                    {
                        continue;
                    }
                    var merit = await GetMeritAsync(o.Id, customMeritsToUse);
                    if (merit == null)
                    {
                        continue;
                    }
                    // Merits that track tournament-invite progress are hidden once the club
                    // already holds an invite.
                    if (merit.IsTournamentInviteProgress && _clubInfo.HasInviteToNextTournament)
                    {
                        continue;
                    }
                    if (merit.MinAppVersionToClaim > 0 && Toolkit.VersionNumber < merit.MinAppVersionToClaim)
                    {
                        continue;
                    }
                    // Claimable merits are always included, but only the first unclaimed,
                    // unclaimable merit of each series is, in definition order. For example, with
                    // ranks A (claimable), B and C (neither claimable nor claimed), A and B are
                    // included and C is not.
                    merit.IncludeInMainList = listCompleted || merit.CanClaim || (!merit.IsClaimed && !includedUnclaimableSeriesIds.Contains(series.SeriesId));
                    if (!merit.CanClaim && !merit.IsClaimed && merit.IncludeInMainList)
                    {
                        includedUnclaimableSeriesIds.Add(series.SeriesId);
                    }
                    // Titleless merits are dropped after the flag logic, so a titleless merit can
                    // still mark its series as already having an unclaimable entry.
                    if (merit.Title.IsNotEmpty())
                    {
                        meritList.Add(merit);
                    }
                }
            }

            // For each series, keeps only the last claimed merit in list order and also drops any
            // merit named by OnlyShowWhenCompletedMeritId. For example, claimed IDs 10, 11 and 12
            // in one series leave only 12; unclaimed merits stay.
            if (listCompleted)
            {
                var idsToRemove = new HashSet<int>();
                var seriesIds = meritList.Where(m => (m != null)).Select(m => m.SeriesId).Distinct();
                foreach (var seriesId in seriesIds)
                {
                    int prevClaimedId = -1;
                    foreach (var merit in meritList)
                    {
                        if (merit == null)
                            continue;

                        if (merit.SeriesId == seriesId && merit.IsClaimed)
                        {
                            if (prevClaimedId != -1)
                            {
                                idsToRemove.Add(prevClaimedId);
                            }
                            if (merit.OnlyShowWhenCompletedMeritId > 0 && !idsToRemove.Contains(merit.OnlyShowWhenCompletedMeritId))
                            {
                                idsToRemove.Add(merit.OnlyShowWhenCompletedMeritId);
                            }

                            prevClaimedId = merit.Id;
                        }
                    }
                }
                meritList.RemoveAll(a => idsToRemove.Contains(a.Id));
            }
            else // if not listCompleted...
            {
                // IDs are collected first and removed afterwards because the list is being
                // enumerated across awaits. A merit whose gating merit is unknown or unclaimed is
                // removed. The gating merit may be absent from the list (filtered out as claimed),
                // so it is fetched directly.
                var idsToRemove = new HashSet<int>();
                foreach (var merit in meritList.Where(m => m.OnlyShowWhenCompletedMeritId > 0))
                {
                    var completedMerit = meritList.FirstOrDefault(m => m.Id == merit.OnlyShowWhenCompletedMeritId) ?? (await GetMeritAsync(merit.OnlyShowWhenCompletedMeritId, customMeritsToUse));
                    if (completedMerit == null || !completedMerit.IsClaimed)
                    {
                        idsToRemove.Add(merit.Id);
                    }
                }
                meritList.RemoveAll(a => idsToRemove.Contains(a.Id));
            }


            // In the in-progress view, merits with requirements sort first (key 0) and then by
            // title; with listCompleted, the order is by title only.
            return meritList
                .OrderBy(m => listCompleted || !m.RequiredMeritIds.HasItems() ? 1 : 0)
                .ThenBy(m => m.Title)
                .ToList();
        }
        
        /// <summary>
        /// Returns null for an unknown ID, or when the wait ends before a build, because the
        /// dictionaries are still null. Progress is taken from the series-level entry in
        /// MeritProgressData, so all ranks in a series share one progress value.
        /// </summary>
        public async Task<MeritVm> GetMeritAsync(int meritId, HashSet<int> customMeritsToUse = null)
        {
            await App.Toolkit.WaitFor(
                condition: () => _isMeritDataLoaded,
                "GetMeritAsync loading of merit data");

            if (_meritIdSeriesDict == null || !_meritIdSeriesDict.TryGetValue(meritId, out var series))
                return null;
            if (_meritIdMeritDefinitionDict == null || !_meritIdMeritDefinitionDict.TryGetValue(meritId, out var merit))
                return null;

            var meritVm = new MeritVm();
            meritVm.Id = merit.Id;
            meritVm.SeriesId = series.SeriesId;
            var merits = _clubInfo.MeritProgressData;
            var meritFromApi = merits?.FirstOrDefault(a => a.SeriesId == series.SeriesId);
            if (meritFromApi != null)
            {
                meritVm.Progress = meritFromApi.Progress;
            }
            
            meritVm.IsClaimed = ((customMeritsToUse ?? ClaimedMeritIds).Contains(meritVm.Id));
            meritVm.TargetAmount = merit.TargetAmount;
            // The "$amount" placeholder is replaced with the short-formatted target amount.
            meritVm.Title = series.Title.ReplaceSafe("$amount", merit.TargetAmount.ShortNum());
            meritVm.IsDisabled = series.IsDisabled;
            // The singular description is used only when the target is exactly 1 and that text is
            // present.
            meritVm.Description =
                (merit.TargetAmount == 1 && series.SingularDescription.IsNotEmpty())
                    ? series.SingularDescription
                    : series.Description.ReplaceSafe("$amount", merit.TargetAmount.ShortNum());
            meritVm.CanClaim = await CanClaimAsync(merit, series, meritFromApi?.Progress, customMeritsToUse);
            meritVm.RewardCash = merit.RewardCash;
            meritVm.RewardTokens = merit.RewardTokens;
            meritVm.RewardOther = merit.RewardOther;
            meritVm.IsLowerProgressBetter = series.IsLowerProgressBetter;
            meritVm.IsRepeatable = series.IsRepeatable;
            meritVm.IsTournamentInviteProgress = series.IsTournamentInviteProgress;
            meritVm.IsFirstOrderOfBusiness = series.IsFirstOrderOfBusiness;
            meritVm.OnlyShowWhenCompletedMeritId = series.OnlyShowWhenCompletedMeritId;
            meritVm.MinAppVersionToClaim = series.MinAppVersionToClaim;
            // True when the amount appears only in the description; GetTitleWithAmount then
            // appends the amount to the title.
            meritVm.IsAmountInSubDescriptionOnly = !series.Title.Contains("$amount") && series.Description != null && series.Description.Contains("$amount");
            meritVm.HideAboveDivision = series.HideAboveDivision;

            meritVm.WillUnlockSponsorship = merit.WillUnlockSponsorship;
            meritVm.WillUnlockSquadTraining = merit.WillUnlockSquadTraining;
            meritVm.WillUnlockPubCreation = merit.WillUnlockPubCreation;
            meritVm.WillUnlockPlayerSelling = merit.WillUnlockPlayerSelling;
            meritVm.WillUnlockTournaments = merit.WillUnlockTournaments;
            meritVm.WillUnlockTournamentInvite = merit.WillUnlockTournamentInvite;
            meritVm.WillUnlockStadiumQualityUpgrades = merit.WillUnlockStadiumQualityUpgrades;
            meritVm.WillUnlockFreeBeer = merit.WillUnlockFreeBeer;
            meritVm.WillUnlockHealthClub = merit.WillUnlockHealthClub;
            meritVm.WillUnlockSponsorChallenges = merit.WillUnlockSponsorChallenges;

            // Each requirement resolves to the first rank in the required series whose target is
            // at least the minimum progress. For example, targets 5, 10 and 25 with a minimum of 8
            // pick the rank with target 10. Requirements pointing at unknown series are skipped.
            if (merit.Requirements.Any())
            {
                meritVm.RequiredMeritIds = new List<int>();
                foreach (var req in merit.Requirements)
                {
                    if (_meritSeriesIdToMeritSeriesDict.TryGetValue(req.SeriesId, out var reqSeries))
                    {
                        var vm = reqSeries.MeritDefinitions?.FirstOrDefault(m => m.TargetAmount >= req.MinimumProgress);
                        if (vm == null)
                        {
                            // Fallback for a single-rank series whose rank has its own
                            // requirements: that rank is used even though its target is below the
                            // minimum.
                            if (reqSeries.MeritDefinitions?.Count == 1 && reqSeries.MeritDefinitions[0].Requirements.HasItems())
                            {
                                vm = reqSeries.MeritDefinitions[0];
                            }
                        }

                        if (vm != null)
                        {
                            meritVm.RequiredMeritIds.Add(vm.Id);
                        }
                    }
                }
            }

            return meritVm;
        }


        /// <summary>
        /// Checks run in this order: data loaded, progress present, not already claimed, app
        /// version, progress against target, then requirements. The first failing check returns
        /// false.
        /// </summary>
        private async Task<bool> CanClaimAsync(MeritDefinition merit, MeritSeries series, long? progress,
            HashSet<int> customMeritsToUse = null)
        {
            var loaded = await App.Toolkit.WaitFor(
                condition: () => _isMeritDataLoaded,
                "CanClaim loading of merit data");
            if (!loaded)
            {
                return false;
            }

            // No progress entry means not claimable, unless the series tracks no progress at all.
            if (!progress.HasValue && !series.HasNoProgress)
            {
                return false;
            }

            if ((customMeritsToUse ?? ClaimedMeritIds).Contains(merit.Id))
            {
                return false;
            }

            if (series.MinAppVersionToClaim > 0 && Toolkit.VersionNumber < series.MinAppVersionToClaim)
            {
                return false;
            }

            // For a lower-is-better series, progress must not exceed the target; otherwise it must
            // reach it. For example, target 10 and progress 7 fail unless lower is better.
            if (!series.HasNoProgress)
            {
                if (series.IsLowerProgressBetter)
                {
                    if (progress > merit.TargetAmount)
                    {
                        return false;
                    }
                }
                else if (progress < merit.TargetAmount)
                {
                    return false;
                }
            }

            foreach (var req in merit.Requirements)
            {
                if (_meritSeriesIdToMeritSeriesDict.TryGetValue(req.SeriesId, out var reqSeries))
                {
                    if (reqSeries == null)
                        continue;
                    // A required series without progress counts as met only when every one of its
                    // definitions is claimed.
                    if (reqSeries.HasNoProgress)
                    {
                        foreach (var m in reqSeries.MeritDefinitions)
                        {
                            if (!(customMeritsToUse ?? ClaimedMeritIds).Contains(m.Id))
                            {
                                return false;
                            }
                        }
                        continue;
                    }
                    // Uses the same first-rank-meeting-the-minimum rule as GetMeritAsync, so the
                    // displayed requirement and the checked one are the same rank.
                    var vm = reqSeries.MeritDefinitions.FirstOrDefault(m => m.TargetAmount >= req.MinimumProgress);
                    if (vm == null)
                    {
                        return false;
                    }

                    if (!(customMeritsToUse ?? ClaimedMeritIds).Contains(vm.Id))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the flag without waiting, unlike the async methods.
        /// </summary>
        public bool IsMeritDataLoaded => _isMeritDataLoaded;

        /// <summary>
        /// Returns true at the first merit that passes filters matching GetMeritsAsync, plus the
        /// disabled check; returns false if none does or the data never loads.
        /// </summary>
        public async Task<bool> HasUnclaimedMeritsAsync()
        {
            await App.Toolkit.WaitFor(
                condition: () => _isMeritDataLoaded,
                "HasUnclaimedMerits loading of merit data");
            if (!_isMeritDataLoaded)
            {
                return false;
            }
            foreach (var series in _meritSeries)
            {
                foreach (var meritDef in series.MeritDefinitions ?? new List<MeritDefinition>())
                {
                    var merit = await GetMeritAsync(meritDef.Id);
                    if (merit == null)
                    {
                        continue;
                    }
                    // Reads the inherited ClubInfo rather than the _clubInfo snapshot; a null
                    // value counts as no invite.
                    if (merit.IsTournamentInviteProgress && (ClubInfo?.HasInviteToNextTournament ?? false))
                    {
                        continue;
                    }
                    if (merit.MinAppVersionToClaim > 0 && Toolkit.VersionNumber < merit.MinAppVersionToClaim)
                    {
                        continue;
                    }
                    if (merit.IsDisabled)
                    {
                        continue;
                    }
                    if (!merit.CanClaim)
                    {
                        continue;
                    }
                    if (ClaimedMeritIds.Contains(meritDef.Id))
                    {
                        continue;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every titled merit, in series and definition order, with no claimed, version or
        /// visibility filtering.
        /// </summary>
        public async Task<List<MeritVm>> GetAllMeritsRawInternalAsync()
        {
            var loaded = await App.Toolkit.WaitFor(
                condition: () => _isMeritDataLoaded,
                "GetAllMeritsRawInternal loading of merit data");
            if (!loaded)
            {
                return new List<MeritVm>();
            }

            var meritList = new List<MeritVm>();
            foreach (var series in _meritSeries)
            {
                foreach (var merit in series.MeritDefinitions ?? new List<MeritDefinition>())
                {
                    var meritVm = await GetMeritAsync(merit.Id);
                    if (meritVm != null)
                    {
                        if (meritVm.Title.IsNotEmpty())
                        {
                            meritList.Add(meritVm);
                        }
                    }
                }
            }

            return meritList;
        }

        /// <summary>
        /// Returns the live list rather than a copy, or an empty list before any build.
        /// </summary>
        public List<MeritSeries> GetMeritSeries()
        {
            return _meritSeries ?? new List<MeritSeries>();
        }

        private string GetTitleWithAmount(MeritVm merit)
        {
            // For example, a merit titled "Win matches" with the amount only in its description
            // comes out as "Win matches | " followed by ShortNum of its target.
            return ((merit.IsAmountInSubDescriptionOnly)
                ? merit.Title.DefaultTo(string.Empty) + " | " + merit.TargetAmount.ShortNum()
                : merit.Title.DefaultTo(string.Empty)) ?? string.Empty;
        }

        /// <summary>
        /// Returns an empty vertical stack if the data never loads. The wrapper is passed on to
        /// ClaimMeritReward. isInnerMerit marks a layout shown inside a popup.
        /// </summary>
        public async Task<StackLayout> BuildMeritBarebonesAsync(MeritVm merit, bool isInnerMerit = false, bool includeHeader = false, StackLayout wrapper = null, HashSet<int> customMeritsToUse = null)
        {
            var bareBonesWrapper = StackVertical;
            var loaded = await App.Toolkit.WaitFor(
                condition: () => _isMeritDataLoaded,
                "BuildMeritBarebonesAsync loading of merit data");
            if (!loaded)
            {
                return bareBonesWrapper;
            }

            // Shows the exact progress figures when the pad under the progress bar is tapped.
            async void InfoPressed()
            {
                await Popup("Progress", merit.Progress.NiceNumber() + " of " + merit.TargetAmount.NiceNumber());
            }
            
            if (includeHeader)
            {
                bareBonesWrapper.Add(OrangeHeaderLabel(merit.Title).HorizCenter());
            }

            if (merit.Description.IsNotEmpty())
            {
                bareBonesWrapper.Add(Label(merit.Description).HorizCenter().TextHorizCenter().AirAboveSmall());
            }

            // Requirements are listed only for unclaimed merits. Each one is resolved through
            // App.MeritFetcher with the same custom claimed set, and unknown IDs are skipped.
            if (!merit.IsClaimed && merit.RequiredMeritIds != null && merit.RequiredMeritIds.Any())
            {
                var requiredStack = StackVertical.HorizCenter().AirAbove().AirBelowSmall().Add(Label("Requires", null, false, default, true).AirBelowTiny().TextHorizCenter());
                var requiredMeritList = new List<MeritVm>();
                foreach (var id in merit.RequiredMeritIds)
                {
                    var req = await App.MeritFetcher.GetMeritAsync(id, customMeritsToUse);
                    if (req != null)
                        requiredMeritList.Add(req);
                }
                
                // Required merits are sorted by displayed title length, shortest first.
                var orderedRequiredMeritList = requiredMeritList.OrderBy(req => GetTitleWithAmount(req).Length);
                foreach (var req in orderedRequiredMeritList)
                {
                    var hstack = StackHorizontal.HorizCenter();
                    if (req.IsClaimed)
                    {
                        hstack.Add(CheckedCheckmark());
                    }
                    else
                    {
                        hstack.Add(EmptyCheckmark());
                    }
                    // The link opens a popup built by calling this method again for the required
                    // merit, with isInnerMerit set so that claiming from there closes popups
                    // first.
                    var link = ElroFenLink(GetTitleWithAmount(req), async () => { await Popup((await BuildMeritBarebonesAsync(req, true, true, null, customMeritsToUse)).ToPopup()); }, true, false, 1000);
                    hstack.Add(link);

                    requiredStack.Add(hstack);
                }
                
                bareBonesWrapper.Add(requiredStack);
            }


            bareBonesWrapper.Add(Air);


            // Cash and tokens are shown side by side when both are present; otherwise the single
            // reward is centered.
            if (merit.RewardCash > 0 && merit.RewardTokens > 0)
            {
                bareBonesWrapper.Add(StackHorizontal.HorizCenter().Add(CashIconStack(merit.RewardCash).AirRightMedium(), TokenIconStack(merit.RewardTokens)));
            }
            else if (merit.RewardCash > 0)
            {
                bareBonesWrapper.Add(CashIconStack(merit.RewardCash).HorizCenter());
            }
            else if (merit.RewardTokens > 0)
            {
                bareBonesWrapper.Add(TokenIconStack(merit.RewardTokens).HorizCenter());
            }
            
            if (merit.RewardOther.IsNotEmpty())
            {
                bareBonesWrapper.Add(LabelFromSpans(Span("unlock").Cream().FaSolid(), Span("\u00A0\u00A0"), Span(merit.RewardOther).Cream()).AirAboveSmall().TextHorizCenter());
            }


            // Claimed merits get neither a claim button nor a progress bar.
            if (!merit.IsClaimed)
            {
                if (merit.CanClaim)
                {
                    // Declared before assignment so the click handler can pass its own button to
                    // ClaimMeritReward.
                    ElroFenNeoButton btn = null;
                    btn = Button("Claim reward", async () =>
                    {
                        if (isInnerMerit)
                            await Toolkit.CloseAllPopupsAsync();
                        if (App.Page?.MeritsTabInProgress != null)
                            await App.Page.MeritsTabInProgress.ClaimMeritReward(merit, btn, wrapper);
                    }, 1500).AirAboveMedium();
                    // First-order-of-business merits get a button filled with the link color and
                    // black text.
                    if (merit.IsFirstOrderOfBusiness)
                    {
                        btn.SetBorderColor(LinkColor);
                        btn.SetBackgroundColor(LinkColor);
                        btn.SetTextColor(ColorBlack);
                    }

                    bareBonesWrapper.Add(btn);
                }
                else if (merit.TargetAmount > 1 && !merit.IsLowerProgressBetter)
                {
                    var progress = ElroFenProgress(null, ColorLightGray, height: 1).Progress(merit.Progress * 100d / merit.TargetAmount);
                    // The bar ignores input so taps reach the pad below it, which opens the
                    // progress popup; the bar sits in the same cell, aligned to the bottom.
                    progress.InputTransparent = true;
                    var pad = Box(width: -1, height: 15).MakeClickable(InfoPressed);

                    var grid = Grid(GridLength.Star)
                        .AddRow()
                        .Add(pad)
                        .AddToPrevCell(progress.VertiEnd());
                    
                    bareBonesWrapper.Add(grid);
                }
            }

            return bareBonesWrapper;
        }
    }
}
