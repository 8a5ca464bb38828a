/*
 * Keeps a pub chat feed in sync with a caller-supplied StackLayout. When chat data changes, it
 * filters the chat entries and builds views for new ones on a background task. It then appends
 * them on the main thread and trims the oldest when the list grows past a preference-driven cap.
 * Member details from the pub info are cached in a dictionary that chat rendering waits for and
 * uses for names, colours, ranks and @mention lookup. One AsyncLock serialises rebuilds, member
 * refreshes, appends and friendly-view removals, and a set of processed entry ids stops any entry
 * from being handled twice. The class also builds the chat history popup and handles
 * friendly-match accept, withdraw and spectate clicks.
 */
using Nito.AsyncEx;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.Shared;
using Sidelines.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Sidelines.App.Domain.Styling;
namespace Sidelines.App.DisplayManager.Pub
{
    /// <summary>
    /// Subscribes to three data and preference events in its constructor and drops them in the
    /// disposal hook, so an instance keeps updating the container until that hook runs.
    /// </summary>
    public class NewPubOrchestrator : ElroFenContentPage
    {
        /// <summary>
        /// Caller-owned container that every chat view is added to; its Children are only read or
        /// changed inside main-thread invocations.
        /// </summary>
        private readonly StackLayout _stackEntries;
        /// <summary>
        /// Ids of every entry already considered, whether it was shown or filtered out; clearing it
        /// makes the next chat-change pass reconsider all entries.
        /// </summary>
        private readonly HashSet<Guid> _processedEntryIds = new HashSet<Guid>();
        private readonly Action<string> _insertNameIntoTextBoxFunc;
        private readonly Action<Guid> _toggleMuteAction;
        private readonly Func<Guid, bool> _isMutedFunc;
        private readonly Action _scrollChatToEndAction;
        /// <summary>
        /// Guards the member cache, the processed-id set and the container across the async
        /// handlers. Nito's AsyncLock is not reentrant, so code holding it must not call anything
        /// that takes it again.
        /// </summary>
        private readonly AsyncLock _asyncLock = new AsyncLock();
        /// <summary>
        /// The current user's own member record, or null; friendly invite views use it to choose
        /// between a withdraw button and a play button.
        /// </summary>
        private PubEntryMemberDetailsVm _meAsMember;
        /// <summary>
        /// Replaced wholesale on each usable pub info update rather than edited in place. Readers
        /// that poll it without the lock always see either the old map or the new one.
        /// </summary>
        private ConcurrentDictionary<Guid, PubEntryMemberDetailsVm> _memberDict = new ConcurrentDictionary<Guid, PubEntryMemberDetailsVm>();
        /// <summary>
        /// Time of the last successful history request; history range buttons refetch only when
        /// this is more than 30 seconds old.
        /// </summary>
        private DateTime _lastPubChatHistoryFetchedAt = DateTime.MinValue;
        /// <summary>
        /// Start of the half-second window in which repeated spectate clicks are ignored.
        /// </summary>
        private DateTime _lastTimeClickedSpectate = DateTime.MinValue;

        public NewPubOrchestrator(StackLayout container, Action<string> insertNameIntoTextBoxFunc, Action<Guid> toggleMuteAction, Func<Guid, bool> isMutedFunc, Action scrollChatToEndAction)
            : base(true, false)
        {
            _stackEntries = container;
            _insertNameIntoTextBoxFunc = insertNameIntoTextBoxFunc;
            _toggleMuteAction = toggleMuteAction;
            _isMutedFunc = isMutedFunc;
            _scrollChatToEndAction = scrollChatToEndAction;

            // The chat handler is also invoked directly after a filter rebuild, so it must
            // tolerate null sender and args.
            Data.OnPubChatChanged += OnPubChatChanged;
            Data.OnPubInfoChanged += OnPubInfoChanged;
            Pref.OnPubFilterPrefChanged += RebuildEntriesStackOnPreferenceChange;
        }

        protected override void OnElroFenContentPageDisposing()
        {
            // Unsubscribes exactly the three handlers added in the constructor, so this instance
            // stops reacting to later data or preference changes.
            Data.OnPubChatChanged -= OnPubChatChanged;
            Data.OnPubInfoChanged -= OnPubInfoChanged;
            Pref.OnPubFilterPrefChanged -= RebuildEntriesStackOnPreferenceChange;
        }

        /// <summary>
        /// Waits 50 ms, then empties both the visible stack and the processed-id set under the
        /// lock, then reruns the chat pass. With the ids cleared, every stored entry is re-filtered
        /// against the new preferences and rebuilt from scratch.
        /// </summary>
        private async void RebuildEntriesStackOnPreferenceChange(object sender, EventArgs e)
        {
            await Task.Delay(50);

            using (await _asyncLock.LockAsync())
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Children are cleared on the main thread because the container belongs to the
                    // UI; the id set is cleared in the same step so the two stay consistent.
                    _stackEntries.Children.Clear();
                    _processedEntryIds.Clear();
                });
            }

            // Called only after the lock is released, because the chat handler acquires the same
            // non-reentrant lock itself.
            OnPubChatChanged(null, null);
        }

        private async void OnPubInfoChanged(object sender, EventArgs e)
        {
            using (await _asyncLock.LockAsync())
            {
                // An empty or missing member list leaves the previous cache in place, so a
                // transient empty update does not blank names and colours.
                if (Data.PubInfo?.Members?.HasItems() == true)
                {
                    // Duplicates are removed by PublicManagerGuid first because ToDictionary
                    // throws on a repeated key.
                    _memberDict = new ConcurrentDictionary<Guid, PubEntryMemberDetailsVm>(
                    Data.PubInfo.Members
                        .Distinct(m => m.PublicManagerGuid)
                        .ToDictionary(m => m.PublicManagerGuid, m => m));

                    // Null when the pub info carries no valid own guid or that guid is not in the
                    // member list.
                    _meAsMember = Data.PubInfo.MyPublicManagerGuid.IsValid() && _memberDict.TryGetValue(Data.PubInfo.MyPublicManagerGuid, out var me) ? me : null;
                }
            }
        }

        /// <summary>
        /// Appends views for chat entries not yet processed. It waits for members, builds views off
        /// the UI thread, trims the stack, appends, scrolls or notifies, and finally records the
        /// processed ids.
        /// </summary>
        private async void OnPubChatChanged(object sender, EventArgs e)
        {
            {
                // Polls every 100 ms for up to 20 seconds until the member cache has entries.
                DateTime waitForMembersUntil = DateTime.UtcNow.AddSeconds(20);
                while (!_memberDict.Any() && DateTime.UtcNow < waitForMembersUntil) // don't show chat entries until members are here since they have config for how each manager's entries are shown
                { 
                    await Task.Delay(100);
                }

                // Returning here marks nothing as processed, so these entries are picked up by a
                // later chat change once members have arrived.
                if (!_memberDict.Any())
                {
                    return;
                }

                // A missing container or Children collection ends the pass; the check runs on the
                // main thread because it reads UI state.
                if (await MainThread.InvokeOnMainThreadAsync(() => _stackEntries?.Children == null))
                {
                    return;
                }

                // Holding the lock across the build and the append keeps two overlapping chat
                // events from creating views for the same unprocessed entries.
                using (await _asyncLock.LockAsync())
                {
                    // Get new views on a background thread
#pragma warning disable HAA0601 // Value type to reference type conversion causing boxing allocation
                    var (viewsToAdd, processedEntryIdsThisTime) = await Task.Run(CreateViewsOfNewMessages);
#pragma warning restore HAA0601 // Value type to reference type conversion causing boxing allocation

                    // Views are already limited to MaxNumEntriesToShow by the builder, so this
                    // count never exceeds that cap.
                    int numViewsToAdd = viewsToAdd.Count;
                    if (numViewsToAdd > 0)
                    {
                        bool usedSpinner = false;
                        // The spinner is shown only for batches of more than 10 views, and only
                        // while the user is on the pub page.
                        if (numViewsToAdd > 10 && App.Page?.Pub != null && await App.Page.Pub.IsOnThisPageAsync())
                        {
                            usedSpinner = true;
                            await SpinnerStartAsync("Building UI...");
                        }

                        await MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            bool userNotified = false;
                            // oldNumEntries is read on the main thread just before appending; the
                            // scroll and notify choices below depend on whether the stack started
                            // empty.
                            int oldNumEntries = _stackEntries.Children.Count;
                            int newNumEntries = oldNumEntries + numViewsToAdd;
                            if (newNumEntries > MaxNumEntriesToShow)
                            {
                                // Trims down to the minimum rather than the maximum, so trimming
                                // does not happen on every new entry. With Max 100 and Min 90, 95
                                // existing plus 10 new gives 105 over 100, so 105 − 90 = 15 oldest
                                // go, leaving 80 + 10 = 90. The count is capped at the current
                                // child count.
                                var oldestNumEntriesToRemove = (newNumEntries - MinNumEntriesToShow).AtMost(_stackEntries.Children.Count);
                                try
                                {
                                    for (int i = 0; i < oldestNumEntriesToRemove; i++)
                                    {
                                        _stackEntries.Children.RemoveAt(0);
                                    }

                                    // Users with auto-scroll enabled are not told about trimming;
                                    // others get a short success notice, which also suppresses the
                                    // new-entry notice below.
                                    if (!Pref.ThePubEnableAutoScroll)
                                    {
                                        userNotified = true;
                                        App.Page?.Pub?.NotifySuccess("Max chat entries reached, removed older", 4, false);
                                    }
                                }
                                catch
                                {
                                }

                            }

                            // New views go to the end in the order built, which follows the stored
                            // entry order.
                            foreach (var newView in viewsToAdd)
                            {
                                _stackEntries.Add(newView);
                            }

                            // An initially empty stack or enabled auto-scroll jumps to the newest
                            // entry. Otherwise the user is told a new entry arrived and the
                            // auto-scroll icon is shaken, unless the trim notice was already
                            // shown.
                            if (oldNumEntries < 1 || Pref.ThePubEnableAutoScroll)
                            {
                                _scrollChatToEndAction?.Invoke();
                            }
                            else if (!userNotified)
                            {
                                if (oldNumEntries > 0 && !Pref.ThePubEnableAutoScroll)
                                {
                                    App.Page?.Pub?.Notify("A new entry arrived", 2.0, true, false);
                                    App.Page?.Pub?.ShakeAutoScrollIcon();
                                }
                            }
                        });

                        // Ids are recorded only after the views are on screen. An id seen again is
                        // logged as an error and not added twice.
                        foreach (var processedEntryId in processedEntryIdsThisTime)
                        {
                            if (_processedEntryIds.Contains(processedEntryId))
                            {
                                Toolkit.LogErrorText($"NewPub: Tried to add an entry id to the stack for the >1 time. {processedEntryId}");
                            }
                            else
                            {
                                _processedEntryIds.Add(processedEntryId);
                            }
                        }

                        if (usedSpinner)
                        {
                            await SpinnerStopAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The user preference with a floor of 20 entries.
        /// </summary>
        private int MaxNumEntriesToShow => Pref.PubMaxNumEntriesToShow.AtLeast(20);
        /// <summary>
        /// Max minus 10 percent of Max, where that percentage is at least 5. Max 20 gives 20 − 5 =
        /// 15, and Max 200 gives 200 − 20 = 180.
        /// </summary>
        private int MinNumEntriesToShow => MaxNumEntriesToShow - (MaxNumEntriesToShow * 0.1).ToInt().AtLeast(5);

        /// <summary>
        /// Runs on a thread-pool task. It takes a copy of all stored entries, filters the
        /// unprocessed ones, and returns their views with the ids of every entry it considered.
        /// </summary>
        private async Task<(List<View>, List<Guid>)> CreateViewsOfNewMessages()
        {
            List<View> viewsToAdd = new List<View>();
            List<Guid> processedEntryIdsThisTime = new List<Guid>();

            var allEntries = await Toolkit.GetPubChatEntriesCopyAsync();
            List<PubChatEntryVm> entriesToUse = new List<PubChatEntryVm>();
            HashSet<Guid> matchIdOfDeletedFriendly = new HashSet<Guid>();
            HashSet<Guid> matchIdOfFriendlyInLiveState = new HashSet<Guid>();
            HashSet<Guid> matchIdOfFriendlyInFinalState = new HashSet<Guid>();
            // This first pass covers all entries, processed ones included. A cancel, live or
            // finished entry therefore suppresses older states of the same match even if it
            // arrived in an earlier batch.
            foreach (var entry in allEntries)
            {
                if (entry.LinkType == SharedConsts.ChatLinkType.CancelFriendlyInvite && entry.MatchId.IsValid())
                {
                    matchIdOfDeletedFriendly.Add(entry.MatchId);
                }
                else if (entry.LinkType == SharedConsts.ChatLinkType.FriendlyFinished && entry.MatchId.IsValid())
                {
                    matchIdOfFriendlyInFinalState.Add(entry.MatchId);
                }
                else if (entry.LinkType == SharedConsts.ChatLinkType.FriendlyAcceptedAndPlayed && entry.MatchId.IsValid())
                {
                    matchIdOfFriendlyInLiveState.Add(entry.MatchId);
                }
            }

            foreach (var entry in allEntries)
            {
                // Null entries and entries with an invalid id are skipped here and never recorded,
                // so they are re-examined on every pass.
                if (entry != null && entry.EntryId.IsValid() && !_processedEntryIds.Contains(entry.EntryId))
                {
                    // Each suppressing branch leaves the entry out of the view list but still
                    // records its id, so it is not reconsidered. For example, an invite and a live
                    // entry for the same match in one batch yield only the live view.
                    if (ShouldIgnoreEntry(entry))
                    {

                    }
                    else if (matchIdOfDeletedFriendly.Contains(entry.MatchId))
                    {
                        // The entry of this friendly match was deleted, so don't show any of its entries
                    }
                    else if (matchIdOfFriendlyInFinalState.Contains(entry.MatchId) && entry.LinkType.IsOneOf(SharedConsts.ChatLinkType.FriendlyInvite, SharedConsts.ChatLinkType.FriendlyAcceptedAndPlayed))
                    {
                        // Since there's a final entry of this friendly match somewhere in the results, ignore the older ones
                        // this means don't show pending or live entries of the same friendly that just went into the final state
                    }
                    else if (entry.LinkType == SharedConsts.ChatLinkType.FriendlyInvite && matchIdOfFriendlyInLiveState.Contains(entry.MatchId))
                    {
                        // Since there's a live entry of this friendly match somewhere in the results, ignore the pending one
                    }
                    else
                    {
                        entriesToUse.Add(entry);
                    }

                    // Every considered entry is marked processed, shown or not, which makes a
                    // later preference change the only way to re-evaluate a filtered-out entry.
                    processedEntryIdsThisTime.Add(entry.EntryId);
                }
            }

            if (entriesToUse.Any())
            {
                // Read once on the main thread; superseded friendly views can only exist on screen
                // if the stack already has children.
                bool stackHasEntries = await MainThread.InvokeOnMainThreadAsync(() => _stackEntries?.Children?.Any() == true);

                // Only the newest MaxNumEntriesToShow entries get views; older ones in the same
                // batch are still recorded as processed.
                foreach (var entry in entriesToUse.TakeLast(MaxNumEntriesToShow))
                {
                    viewsToAdd.Add(CreateViewForEntry(entry).AirBelow());

                    if (stackHasEntries)
                    {
                        // Starts removal of older-state views of the same friendly match already
                        // on screen. The call is async void and is not awaited, so it finishes
                        // independently of this build.
                        RemoveReplacedFriendlyViews(entry);
                    }
                }
            }

            return (viewsToAdd, processedEntryIdsThisTime);
        }

        /// <summary>
        /// A live entry removes the invite view of its match, and a finished entry removes both the
        /// invite and the live views. Finished views carry no AutomationId, so they are never
        /// targets here.
        /// </summary>
        private async void RemoveReplacedFriendlyViews(PubChatEntryVm entry)
        {
            List<string> automationIdsToRemove = new List<string>();

            if (entry.LinkType == SharedConsts.ChatLinkType.FriendlyAcceptedAndPlayed || entry.LinkType == SharedConsts.ChatLinkType.FriendlyFinished)
            {
                var automationId = CreateAutomationIdForFriendly(SharedConsts.ChatLinkType.FriendlyInvite, entry.MatchId);
                automationIdsToRemove.Add(automationId);
            }

            if (entry.LinkType == SharedConsts.ChatLinkType.FriendlyFinished)
            {
                var automationId = CreateAutomationIdForFriendly(SharedConsts.ChatLinkType.FriendlyAcceptedAndPlayed, entry.MatchId);
                automationIdsToRemove.Add(automationId);
            }

            foreach (var automationId in automationIdsToRemove)
            {
                await TryRemoveViewNeedsWrappingLock(automationId);
            }
        }

        /// <summary>
        /// Removes the first child whose AutomationId matches, on the main thread. The method does
        /// not take the lock itself; as its name says, the caller wraps it.
        /// </summary>
        private Task TryRemoveViewNeedsWrappingLock(string automationId)
        {
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (_stackEntries?.Children == null)
                {
                    return;
                }

                // Stops after the first match, so at most one view per call is removed; an
                // exception from RemoveAt is swallowed.
                for (int i = 0; i < _stackEntries.Children.Count; i++)
                {
                    if (_stackEntries.Children[i].AutomationId == automationId)
                    {
                        try
                        {
                            _stackEntries.Children.RemoveAt(i);
                        }
                        catch
                        {
                        }
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Chooses a view builder by LinkType. Friendly types take precedence, then instant
        /// promotion, member joins, and then plain chat and the buy, sell, recruit and share links.
        /// Any other type gets a fallback label naming the type.
        /// </summary>
        private View CreateViewForEntry(PubChatEntryVm entry)
        {
            if (entry.LinkType.IsOneOf(SharedConsts.ChatLinkType.FriendlyInvite, SharedConsts.ChatLinkType.FriendlyAcceptedAndPlayed, SharedConsts.ChatLinkType.FriendlyFinished))
            {
                return CreateViewFriendly(entry);
            }

            if (entry.LinkType == SharedConsts.ChatLinkType.InstantPromotionUsed)
            {
                return CreateViewInstantPromotionUsed(entry);
            }

            if (entry.LinkType == SharedConsts.ChatLinkType.ANewMemberJoined)
            {
                return CreateViewNewMemberJoined(entry);
            }

            bool isBuySellRecruitShare = entry.LinkType.IsOneOf(SharedConsts.ChatLinkType.Buy, SharedConsts.ChatLinkType.Sell, SharedConsts.ChatLinkType.Recruit, SharedConsts.ChatLinkType.Share);
            if ((entry.LinkType == SharedConsts.ChatLinkType.Chat || isBuySellRecruitShare))
            {
                return CreateTextChatView(entry, isBuySellRecruitShare);
            }

            // Fallback
            return Label($"Unsupported chat entry of type {entry.LinkType}. Please notify ElroFen :)");
        }

        private View CreateTextChatView(PubChatEntryVm entry, bool isBuySellRecruitShare)
        {
            // member stays null when the poster is not in the cache. Entries with an invalid
            // poster guid reach this point because the filter only drops valid guids that are not
            // members.
            _memberDict.TryGetValue(entry.PostedByPublicManagerGuid, out PubEntryMemberDetailsVm member);
            // Also reports whether any #, * or @ formatting was found; when it was, the spans are
            // shown instead of the plain text.
            var text = LabelSpansWithMentionSupport(entry.Text, true, out bool needsRichText);
            // hasText is true only for plain, non-empty text with no formatting spans.
            bool hasText = !needsRichText && entry.Text.IsNotEmpty();
            bool isHighlightedSystemMessage = entry.IsSystemMessage && hasText && member != null;
            // Because hasText rules out rich text, this is true for plain text that is neither a
            // highlighted system message nor a regular member chat message. Together with the
            // highlight flag it makes every plain system message very light gray while ordinary
            // chat stays white.
            bool shouldUseOrangeTextColor = !(isHighlightedSystemMessage || (!entry.IsSystemMessage && entry.LinkType == SharedConsts.ChatLinkType.Chat && hasText || needsRichText)) && hasText;

            StackLayout topLine = StackHorizontal;
            StackLayout chatEntryContainer = StackVertical;
            // The metal rank icon is added only for a positive rank.
            if (member?.ManagerMetalRank > 0)
            {
                topLine.Add(MetalRankImage(member.ManagerMetalRank, 14).VertiCenter().MarginRight(3.5).MarginBottom(0));
            }

            // Name link coloured by owner or co-owner role. A click opens the manager view with
            // the option to insert the name into the text box.
            ElroFenLink teamName = ElroFenLink(member?.Name, () => OnManagerNameClicked(member, true)).Color(GetNameColor(member)).VertiEnd().AirRightSmall();
            topLine.Add(teamName);

            if (member?.ShowPremium == true)
            {
                topLine.Add(LabelPremium().AirRightSmall());
            }

            // Built only for a positive division id. For example, division 3 with rank 7 gives "D3
            // #7", and a missing rank gives "D3". One specific manager guid always gets a fixed
            // label.
            string divisionText = member?.DivisionId > 0 ? $"D{member.DivisionId}" : string.Empty;
            if (divisionText.IsNotEmpty())
            {
                if (member?.DivisionRank > 0)
                {
                    divisionText += $" #{member.DivisionRank}";
                }

                if (member?.PublicManagerGuid == SharedConsts.PublicManagerGuidElroFen)
                {
                    divisionText = "DS #51";
                }

                var divLabel = VeryLightGrayLabel($"{divisionText}")!.TextVertiCenter().VertiEnd().Smaller().Smaller();
                topLine.Add(divLabel);
            }

            string timeStampLongDate = Toolkit.ServerUtcTicksToLocalTime(entry.TimestampUtcTicks).ShortTime();
            var timeLabel = VeryLightGrayLabel(timeStampLongDate)!.TextVertiCenter().VertiEnd().Smaller().HorizEndExp();
            topLine.Add(timeLabel);

            // The header line with name, rank, division and time is attached only when the poster
            // is a known member; anonymous entries show just their body.
            if (member != null)
            {
                chatEntryContainer.Add(topLine);
            }

            if (isBuySellRecruitShare)
            {
                // Maps the link type to a verb prefix; share entries read "Linked".
                string purpose = entry.LinkType == SharedConsts.ChatLinkType.Buy ? "Bought " : (entry.LinkType == SharedConsts.ChatLinkType.Sell ? "Sold " : (entry.LinkType == SharedConsts.ChatLinkType.Recruit ? "Recruited " : (entry.LinkType == SharedConsts.ChatLinkType.Share ? "Linked " : string.Empty)));
                var purposeTxt = VeryLightGrayLabel(purpose)!.AirRightTiny();
                var link = ElroFenLink(entry.LinkName);
                // A click loads the linked player and shows it in a popup. If loading yields
                // nothing, the link is grayed and its click replaced with a no-op, so later clicks
                // do nothing.
                link.MakeClickable(async () =>
                {
                    var player = await GetOrLoadPlayerDataOrShowErrorAsync(entry.LinkGuid);
                    if (player != null)
                    {
                        var view = await PlayerViewBuilder.BuildAsync(player);
                        await Popup(view);
                    }
                    else
                    {
                        link.GrayLink().MakeClickable(() => { });
                    }
                });

                var linkLine = StackHorizontal
                    .Add(purposeTxt)
                    .Add(link);

                chatEntryContainer.Add(linkLine);
            }
            else if (needsRichText)
            {
                var richTextLabel = LabelFromSpans(text);
                chatEntryContainer.Add(richTextLabel);
            }
            else if (entry.Text.IsNotEmpty())
            {
                // Plain system text is very light gray and ordinary chat is white, as decided by
                // the flags above.
                chatEntryContainer.Add(Label(entry.Text).Color(shouldUseOrangeTextColor || isHighlightedSystemMessage ? ColorVeryLightGray : ColorWhite));
            }

            return chatEntryContainer
                .ToSmoothFrame();
        }

        /// <summary>
        /// Builds one of three friendly-match cards. Invite and live cards get an AutomationId
        /// derived from match id and type, so a later state can find and remove them.
        /// </summary>
        private View CreateViewFriendly(PubChatEntryVm entry)
        {
            if (entry.LinkType == SharedConsts.ChatLinkType.FriendlyInvite)
            {
                // An invite counts as the user's own only when the cached own record has a valid
                // guid equal to the poster's guid.
                bool isOwn = _meAsMember?.PublicManagerGuid.IsValid() == true && _meAsMember.PublicManagerGuid == entry.PostedByPublicManagerGuid;
                string teamName = entry.HomeTeam;

                StackLayout inner = StackVertical.Add(OrangeLabel(teamName)!.UpperSmall().HorizCenter().AirBelowSmall())
                    .Add(Label("is looking for a friendly match...")!.FullHorizCenter());

                if (entry.FriendlyInvitationMessage.IsNotEmpty())
                {
                    inner.Add(CreamLabel(entry.FriendlyInvitationMessage)!.FullHorizCenter());
                }

                // Own invites offer withdrawal; anyone else's invite offers to play against the
                // named home team. Both actions carry the match id and the entry id so the entry
                // can be deleted afterwards.
                ElroFenNeoButton? btn = isOwn
                    ? Button("Withdraw invite to friendly", () => WithdrawFriendly(entry.MatchId, entry.EntryId), 1500)
                    : Button($"Play friendly vs {teamName}", () => AcceptFriendly(entry.MatchId, entry.EntryId), 1500);

                var layout = StackVertical.Add(inner)
                    .Add(btn!.AirAboveMedium());

                return layout.ToSmoothFrame()
                    .AutomationId(CreateAutomationIdForFriendly(entry.LinkType, entry.MatchId));
            }

            if (entry.LinkType == SharedConsts.ChatLinkType.FriendlyAcceptedAndPlayed)
            {
                // The live card shows a date header, a clickable Watch line that starts
                // spectating, and the two team names. Null team names are shown as empty.
                var result = StackVertical
                    .Add(LabelFromSpans(Span("FRIENDLY MATCH" + Environment.NewLine).Orange().FontSize(13.5), Span(Toolkit.ServerUtcTicksToLocalTime(entry.MatchDateTimeUtcTicks).ShortDateTime()).VeryLightGray().Smaller())!.FullHorizCenter().AirBelow())
                    .Add(StackHorizontal
                        .Add(GreenLabel("Live!")!.AirRight())
                        .Add(Label("eye")!.VertiCenter().FaSolid().LinkColor().AirRightSmall().MarginTop(2))
                        .Add(Label("Watch").LinkColor())
                        .HorizCenter()
                        .AirBelowSmall()
                        .MakeClickable(() => OnSpectateLinkClickedAsync(entry.MatchId)))
                    .Add(LabelFromSpans(Span((entry.HomeTeam ?? string.Empty).ToUpper()).Orange().Smaller(), Span("\u00A0\u00A0vs\u00A0\u00A0").VeryLightGray(), Span((entry.AwayTeam ?? string.Empty).ToUpper()).Cream().Smaller())!.FullHorizCenter())
                    .ToSmoothFrame()
                    .AutomationId(CreateAutomationIdForFriendly(entry.LinkType, entry.MatchId));

                return result;
            }

            if (entry.LinkType == SharedConsts.ChatLinkType.FriendlyFinished)
            {
                // A tie colours both scores white; otherwise the higher score is green and the
                // lower red. For example, 2 − 1 shows green 2 and red 1.
                bool isTied = entry.HomeScore == entry.AwayScore;
                bool homeOutScored = entry.HomeScore > entry.AwayScore;
                bool awayOutScored = entry.HomeScore < entry.AwayScore;

                // When the match went to penalties, a small "p" follows the winner's score only.
                // This card has no AutomationId.
                return StackVertical
                    .Add(LabelFromSpans(Span("FRIENDLY MATCH" + Environment.NewLine).Orange().FontSize(13.5), Span(Toolkit.ServerUtcTicksToLocalTime(entry.MatchDateTimeUtcTicks).ShortDateTime()).VeryLightGray().Smaller())!.FullHorizCenter().AirBelow())
                    .Add(Grid(GridLength.Star, GridLength.Auto, GridLength.Star)
                        .AddRow(default(GridLength?))
                        .Add(OrangeLabel(entry.HomeTeam)!.UpperSmall().HorizEnd().VertiCenter(), null)
                        .Add(
                            LabelFromSpans(
                                Span(entry.HomeScore.ToString()).Color(isTied ? ColorWhite : (homeOutScored ? ColorGreen : ColorRed)),
                                entry.FriendlyHadPenaltyShootout && homeOutScored ? Span("p").VeryLightGray().Smaller() : null,
                                Span(" - "),
                                Span(entry.AwayScore.ToString()).Color(isTied ? ColorWhite : (awayOutScored ? ColorGreen : ColorRed)),
                                entry.FriendlyHadPenaltyShootout && awayOutScored ? Span("p").VeryLightGray().Smaller() : null)
                                    .AirLeft().AirRight().VertiCenter(),
                            null)
                        .Add(CreamLabel(entry.AwayTeam)!.UpperSmall().VertiCenter(), null)
                    )
                    .ToSmoothFrame();
            }

            // Only reached for a link type other than the three friendly ones; such calls are
            // logged and get a placeholder view.
            Toolkit.LogErrorText($"Pub CreateViewFriendly used for event of LinkType {entry.LinkType}");
            return Placeholder;
        }

        private View CreateViewNewMemberJoined(PubChatEntryVm entry)
        {
            string name = string.Empty;
            // The joining name is the text before the phrase, minus the separating character. "X
            // entered the pub!" finds the phrase at index 2 and takes one character, "X". A phrase
            // at index 0 or not found leaves the name empty.
            int idxEnteredThePub = entry.Text.IndexOf("entered the pub!", StringComparison.InvariantCultureIgnoreCase);
            if (idxEnteredThePub > 0)
            {
                name = entry.Text.SubstrSafe(0, idxEnteredThePub - 1);
            }

            // Clicking this icon link inserts the extracted name into the chat text box.
            ElroFenLink eye = ElroFenLink("at", () => _insertNameIntoTextBoxFunc.Invoke(name)).FaSolid().MarginTop(2);
            return BoxHeader(entry.Text, eye);
        }

        private View CreateViewInstantPromotionUsed(PubChatEntryVm entry)
        {
            return OrangeLabel(entry.Text)!.HorizCenter().ToSmoothFrame(Color.FromHex("#2a32cd32"));
        }

        public List<Span> LabelSpansWithMentionSupport(string text, bool includeInsertManagerNameInPubChatLink, out bool needsRichText)
        {
            needsRichText = false;
            var result = new List<Span>();
            var accumulatedText = string.Empty;
            // Joins collected words with single spaces, so runs of spaces in the original text
            // collapse to one.
            void AccumulateText(string t)
            {
                if (accumulatedText.IsNotEmpty())
                {
                    accumulatedText += " ";
                }

                accumulatedText += t;
            }

            try
            {
                string channelSpecialMarker = "channel";
                string pubSpecialMarker = "pub";
                var curTextParts = text.DefaultTo(string.Empty).Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < curTextParts.Length; i++)
                {
                    string word = curTextParts[i];
                    // Lookahead words are null at the end of the text; the mention matching below
                    // uses them to match names of two or three words.
                    string nextWord = i < (curTextParts.Length - 1) ? curTextParts[i + 1] : null;
                    string nextNextWord = i < (curTextParts.Length - 2) ? curTextParts[i + 2] : null;

                    // A lone "#" is left as plain text; longer #words are flushed after any
                    // pending plain text and kept whole, including the #.
                    if (word.Length > 1 && word.StartsWith("#"))
                    {
                        // Using the whole word, including the #
                        if (accumulatedText.IsNotEmpty())
                        {
                            result.Add(Span(accumulatedText + " "));
                            accumulatedText = string.Empty;
                        }

                        needsRichText = true;
                        result.Add(Span(word + " ").Color(DimmedColorGreen));
                    }
                    else if (word.Length > 1 && word.StartsWith("*"))
                    {
                        if (accumulatedText.IsNotEmpty())
                        {
                            result.Add(Span(accumulatedText + " "));
                            accumulatedText = string.Empty;
                        }

                        needsRichText = true;
                        // Remove the *, make the rest bold
                        result.Add(Span(word.ReplaceSafe("*", string.Empty) + " ", bold: true));
                    }
                    else if (word.Length > 1 && word.StartsWith("@"))
                    {
                        bool skipNext = false;
                        bool skipNextNext = false;
                        string teamNameFromCode = null;
                        PubEntryMemberDetailsVm targetMember = null;
                        // Both markers match by prefix, so "@pub!" and "@channel," count, and both
                        // are rendered as "pub".
                        bool isChannelSpecialMarker = word.ToLower().StartsWith($"@{channelSpecialMarker}");
                        bool isPubSpecialMarker = word.ToLower().StartsWith($"@{pubSpecialMarker}");
                        if (!isChannelSpecialMarker && !isPubSpecialMarker && _memberDict?.Any() == true)
                        {
                            string wordWithoutAtAndPunctuation = RemovePunctuation(word.SubstrSafe(1));
                            string nextWordWithoutAtAndPunctuation = RemovePunctuation(nextWord.DefaultTo(string.Empty));
                            string nextNextWordWithoutAtAndPunctuation = RemovePunctuation(nextNextWord.DefaultTo(string.Empty));

                            // Lower divisions come first and members without a division come last,
                            // so when names collide the first match in this order wins.
                            List<PubEntryMemberDetailsVm> members = _memberDict.Values.OrderBy(v => v.DivisionId >= 1 ? v.DivisionId : int.MaxValue).ToList();

                            // find by first/second/third name, prefer longest name, to allow using First at the same time as Second
                            if (nextNextWordWithoutAtAndPunctuation != null)
                            {
                                // Match attempts run in order: three words exactly, two words
                                // exactly, the single word exactly, then first name plus a prefix
                                // of the remaining parts. After that, the word starting with a
                                // member name is tried, and finally the member's first word equal
                                // to the word.
                                targetMember = members.FirstOrDefault(m => (wordWithoutAtAndPunctuation + " " + nextWordWithoutAtAndPunctuation + " " + nextNextWordWithoutAtAndPunctuation).EqualsCi(m.Name));
                                if (targetMember != null)
                                {
                                    skipNextNext = true;
                                }
                            }

                            if (targetMember == null && nextWordWithoutAtAndPunctuation != null)
                            {
                                targetMember = members.FirstOrDefault(m => (wordWithoutAtAndPunctuation + " " + nextWordWithoutAtAndPunctuation).EqualsCi(m.Name));
                                if (targetMember != null)
                                {
                                    skipNext = true;
                                }
                            }

                            if (targetMember == null)
                            {
                                targetMember = members.FirstOrDefault(m => wordWithoutAtAndPunctuation.EqualsCi(m.Name));
                            }

                            if (targetMember == null)
                            {
                                foreach (var v in members)
                                {
                                    // Member names are split on spaces. Only names of exactly two
                                    // or three parts can match across following words here; the
                                    // rest of each name only has to be a prefix of the following
                                    // word.
                                    var firstThreeNames = v.Name.DefaultTo(string.Empty).Split(" ", StringSplitOptions.RemoveEmptyEntries);

                                    if (wordWithoutAtAndPunctuation.EqualsCi(firstThreeNames[0]))
                                    {
                                        if (firstThreeNames.Length == 3 && nextNextWordWithoutAtAndPunctuation != null && nextWordWithoutAtAndPunctuation.EqualsCi(firstThreeNames[1]) && nextNextWordWithoutAtAndPunctuation.StartsWithCi(firstThreeNames[2]))
                                        {
                                            targetMember = v;
                                            skipNextNext = true;
                                            break;
                                        }
                                        else if (firstThreeNames.Length == 2 && nextWordWithoutAtAndPunctuation != null && nextWordWithoutAtAndPunctuation.StartsWithCi(firstThreeNames[1]))
                                        {
                                            targetMember = v;
                                            skipNext = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (targetMember == null)
                            {
                                // Catches a mention with trailing characters that punctuation
                                // removal did not strip, such as "@Bobxyz" for a member named Bob.
                                targetMember = members.FirstOrDefault(m => wordWithoutAtAndPunctuation.StartsWith(m.Name, StringComparison.InvariantCultureIgnoreCase));
                            }

                            if (targetMember == null)
                            {
                                targetMember = members.FirstOrDefault(m => m.Name.FirstWord().EqualsCi(wordWithoutAtAndPunctuation));
                            }
                        }
                     
                        if (isChannelSpecialMarker || isPubSpecialMarker || targetMember != null)
                        {
                            if (accumulatedText.IsNotEmpty())
                            {
                                result.Add(Span(accumulatedText + " "));
                                accumulatedText = string.Empty;
                            }

                            // Markers and mentions of the user's own manager are green and bold;
                            // other mentions take the member's role colour and open the manager
                            // view on click.
                            bool usePrimaryColor = isChannelSpecialMarker || isPubSpecialMarker || targetMember.PublicManagerGuid == ClubInfo.MyPublicManagerGuid;
                            bool usePrimaryColorBold = usePrimaryColor;

                            var color = usePrimaryColor ? ColorGreen : GetNameColor(targetMember);

                            var teamSpan = Span((isChannelSpecialMarker ? pubSpecialMarker : (isPubSpecialMarker ? pubSpecialMarker : targetMember.Name)), bold: usePrimaryColorBold).Color(color);
                            if (!isChannelSpecialMarker && !isPubSpecialMarker)
                            {
                                teamSpan.MakeClickable(() => OnManagerNameClicked(targetMember, includeInsertManagerNameInPubChatLink));
                            }

                            needsRichText = true;
                            result.Add(Span("@").Smaller().Color(ColorLessLightGray));
                            result.Add(teamSpan);

                            // Skips the words consumed by a multi-word match and re-emits any
                            // characters past the name. With "@Red Lions," and member "Red Lions",
                            // 4 + 6 + 1 = 11 exceeds 9 + 1 = 10, so nextWord.Substring(9 − 4) =
                            // "," follows the name.
                            if (skipNextNext && nextWord != null)
                            {
                                i += 2;
                                if ((word.Length + nextWord.Length + nextNextWord.Length + 2) > (targetMember.Name.Length + 1))
                                {
                                    result.Add(Span(nextNextWord.Substring(targetMember.Name.Length - word.Length - nextWord.Length)));
                                }
                            }
                            else if (skipNext)
                            {
                                i += 1;
                                if ((word.Length + nextWord.Length + 1) > (targetMember.Name.Length + 1))
                                {
                                    result.Add(Span(nextWord.Substring(targetMember.Name.Length - word.Length)));
                                }
                            }
                            // using full team name in chat message
                            else if (teamNameFromCode != null)
                            {
                                if (word.Length > teamNameFromCode.Length + 1)
                                {
                                    result.Add(Span(word.Substring(teamNameFromCode.Length + 1)));
                                }
                            }
                            // using special pub / channel mentions
                            else if (isPubSpecialMarker && (word.Length > pubSpecialMarker.Length + 1))
                            {
                                result.Add(Span(word.Substring(pubSpecialMarker.Length + 1)));
                            }
                            else if (isChannelSpecialMarker && (word.Length > channelSpecialMarker.Length + 1) || targetMember != null && (word.Length > targetMember.Name.Length + 1))
                            {
                                result.Add(Span(word.Substring((targetMember != null ? targetMember.Name : channelSpecialMarker).Length + 1)));
                            }

                            // Each mention is followed by its own space span, because it bypasses
                            // the accumulated text that normally supplies spacing.
                            result.Add(Span(" "));
                        }
                        else
                        {
                            // An @word that matches no member stays in the plain text.
                            AccumulateText(word);
                        }
                    }
                    else
                    {
                        AccumulateText(word);
                    }
                }

                if (accumulatedText.IsNotEmpty())
                {
                    result.Add(Span(accumulatedText));
                }
            }
            catch
            {
                result.Add(Span(text));
            }

            // Removes null spans from the result before returning it.
            result.RemoveAll(s => s == null);

            return result;
        }

        private string RemovePunctuation(string word)
        {
            // Trims only trailing characters from this list, so "Bob!?" becomes "Bob" while
            // "B.o.b" is unchanged; null stays null.
            return word?.TrimEnd('!', '"', '#', '¤', '%', '&', '/', '(', ')', '=', '?', '`', '.', ',', ':', ';', '£', '$', '€', '{', '}', '[', ']', '´');
        }

        /// <summary>
        /// Owners are dark orange, co-owners orange, and other members or a null member cream.
        /// </summary>
        public Color GetNameColor(PubEntryMemberDetailsVm member)
        {
            if (member != null)
            {
                if (member.IsOwner)
                {
                    return ColorDarkOrange;
                }
                else if (member.IsCoOwner)
                {
                    return ColorOrange;
                }
                else
                {
                    return ColorCream;
                }
            }

            return ColorCream;
        }

        public async void OnManagerNameClicked(PubEntryMemberDetailsVm member, bool includeInsertManagerNameInPubChatLink)
        {
            if (member == null)
            {
                return;
            }

            // The insert-name action is passed only when requested, for example in the history
            // popup it is not. Mute toggling and the muted check are always forwarded.
            await ManagerViewBuilder.ShowManagerAsync(member.PublicManagerGuid, member.Name, member.TeamName, member.ShowPremium, member.DivisionId, member.DivisionRank, includeInsertManagerNameInPubChatLink ? () => _insertNameIntoTextBoxFunc.Invoke(member.Name) : null, () => _toggleMuteAction.Invoke(member.PublicManagerGuid), _isMutedFunc);
        }

        private bool ShouldIgnoreEntry(PubChatEntryVm entry)
        {
            // A valid poster guid that is not in the member cache hides the entry, while entries
            // with an invalid poster guid pass this check.
            if (entry.PostedByPublicManagerGuid.IsValid() && !_memberDict.ContainsKey(entry.PostedByPublicManagerGuid))
            {
                return true;
            }

            // Division joins, important messages, deleted messages and cancel markers are always
            // hidden. The cancel markers are still used in the first pass to suppress their
            // match's other entries.
            if (entry.LinkType == SharedConsts.ChatLinkType.DivisionJoined || entry.LinkType == SharedConsts.ChatLinkType.ImportantMessage)
            {
                return true;
            }

            if (entry.LinkType == SharedConsts.ChatLinkType.DeletedMessage)
            {
                return true;
            }

            if (entry.LinkType == SharedConsts.ChatLinkType.CancelFriendlyInvite)
            {
                return true;
            }

            // The remaining checks apply the user's filter preferences; changing them triggers a
            // full rebuild through the preference event.
            if (Pref.PubHideManagerJoins && entry.LinkType == SharedConsts.ChatLinkType.ANewMemberJoined)
            {
                return true;
            }

            if (Pref.PubHideRecruit && entry.LinkType == SharedConsts.ChatLinkType.Recruit)
            {
                return true;
            }

            if (Pref.PubHideBuySell && entry.LinkType.IsOneOf(SharedConsts.ChatLinkType.Buy, SharedConsts.ChatLinkType.Sell))
            {
                return true;
            }

            if (Pref.PubHideSystemTexts && entry.IsSystemMessage && entry.LinkType == SharedConsts.ChatLinkType.Chat)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fetches the history once and returns a plain failure layout if that request fails.
        /// Otherwise it builds a popup with four range buttons that re-render the archive, first
        /// showing the last two hours.
        /// </summary>
        public async Task<StackLayout> BuildChatHistoryAsync()
        {
            var result = await Api.GetPubChatHistory();
            if (result.ResultCode == ResultCode.Success)
            {

            }
            else
            {
                return StackVertical.Add(Label("Request failed. Please try again later!")!.FullHorizCenter()); 
            }

            _lastPubChatHistoryFetchedAt = DateTime.Now;

            StackLayout labelContainer = StackVertical.AirAboveBig();
            Label labelLookback = Label("");

            // Shared by all range buttons. It refetches only when the last fetch is over 30
            // seconds old and keeps the previous result if the refetch fails. The spans are built
            // on a background task and then placed in the container.
            async void UpdateLabelFor(int? maxNumMHoursBack = null, bool useSpinner = true)
            {
                if (DateTimeExtensions.SecondsSince(_lastPubChatHistoryFetchedAt, 1) > 30)
                {
                    _lastPubChatHistoryFetchedAt = DateTime.Now;
                    var result2 = await Api.GetPubChatHistory();
                    if (result2.ResultCode == ResultCode.Success)
                    {
                        result = result2;
                    }
                }

                if (useSpinner)
                {
                    await SpinnerStartAsync("Extracting archive...");
                }

                var stuff = await Task.Run(() => LabelFromSpans(CreateTextChatSpans(result.Entries, maxNumMHoursBack)));

                Uif(() =>
                {
                    labelContainer.SetContent(stuff);
                    // For example, 2 gives "Showing entries from the last 2 hours", 1 gives
                    // "hour", and null shows all entries.
                    labelLookback.Text = maxNumMHoursBack != null ? $"Showing entries from the last {maxNumMHoursBack} hour{(maxNumMHoursBack != 1 ? "s" : string.Empty)}" : "Showing all available entries";
                });

                if (useSpinner)
                {
                    await SpinnerStopAsync();
                }
            }

            var prevs = Button("2h", () => UpdateLabelFor(2)).NoClickCooldown();
            var prevTwoDays = Button("6h", () => UpdateLabelFor(6)).NoClickCooldown();
            var prevWeek = Button("12h", () => UpdateLabelFor(12)).NoClickCooldown();
            // A null range means no time limit, so every fetched entry is considered.
            var prevMonth = Button("Max", () => UpdateLabelFor()).NoClickCooldown();
            var layout = StackVertical
                .Add(BigPopupHeaderLabel("Chat history"))
                .Add(labelLookback.FullHorizCenter().AirBelowSmall())
                .Add(Grid(GridLength.Star, GridLength.Star, GridLength.Star, GridLength.Star)
                    .AddRow(default(GridLength?))
                    .Add(prevs.AirRightTiny(), null)
                    .Add(prevTwoDays.AirRightTiny(), null)
                    .Add(prevWeek.AirRightTiny(), null)
                    .Add(prevMonth.AirRightTiny(), null))
                .Add(labelContainer)
                .Add(Button("Close popup", () => Toolkit.CloseLastPopupAsync(true)).AirAboveBig());

            // Fills the initial two-hour view without a spinner; as an async void call it is not
            // awaited, so the popup can appear before the content arrives.
            UpdateLabelFor(2, false);

            return layout.ToPopup();
        }

        /// <summary>
        /// Keeps only non-system chat messages with text from members in the cache. It drops
        /// entries older than the range and entries from muted managers, except the user's own, and
        /// separates entries with blank lines.
        /// </summary>
        private List<Span> CreateTextChatSpans(List<PubChatEntryVm> entries, int? maxNumMHoursBack = null)
        {
            int counter = 0;
            var result = new List<Span>();
            var mutedGuids = Pref.MutedPublicManagerGuids;

            // With no range the cutoff is DateTime.MinValue, so no entry is dropped by time;
            // otherwise entries older than now minus that many hours are skipped.
            var minTime = maxNumMHoursBack == null ? DateTime.MinValue : DateTime.Now.AddHours(-maxNumMHoursBack.Value);
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                if (entry.LinkType == SharedConsts.ChatLinkType.Chat && !entry.IsSystemMessage && !entry.Text.IsEmpty() && _memberDict.TryGetValue(entry.PostedByPublicManagerGuid, out var member))
                {
                    DateTime time = Toolkit.ServerUtcTicksToLocalTime(entry.TimestampUtcTicks);
                    if (time < minTime)
                    {
                        continue;
                    }

                    if (mutedGuids.Contains(entry.PostedByPublicManagerGuid))
                    {
                        // A muted guid still shows when it is the user's own manager guid.
                        if (entry.PostedByPublicManagerGuid != ClubInfo?.MyPublicManagerGuid)
                        {
                            continue;
                        }
                    }

                    if (counter > 0)
                    {
                        result.Add(Span(Environment.NewLine + Environment.NewLine));
                    }

                    // Each entry is a bold, role-coloured, clickable name, then a small line with
                    // division and date, then the body text formatted by the pub page's rich-text
                    // builder.
                    result.Add(Span(member.Name, bold: true).Color(App.Page.Pub.GetNameColor(member)).MakeClickable(() => OnManagerNameClicked(member, false)));
                    result.Add(Span($"\u00A0\u00A0D{member.DivisionId}\u00A0\u00A0\u00A0{time.ShortDateTime()}{Environment.NewLine}").VeryLightGray().Smaller().Smaller());
                    result.AddRange(App.Page.Pub.PubWidgetCreateRichText(entry.Text));

                    counter++;
                }
            }

            if (!result.Any())
            {
                result.Add(Span("No entries found in the chosen period"));
            }

            return result;
        }

        /// <summary>
        /// Combines match id and link type, so the invite and live cards of the same match get
        /// different ids and can be removed separately.
        /// </summary>
        private string CreateAutomationIdForFriendly(int linkType, Guid matchId)
        {
            return $"Friendly_{matchId}_{linkType}";
        }

        private async void OnSpectateLinkClickedAsync(Guid matchId)
        {
            // Ignores clicks within half a second of the last one and while a match is being
            // entered, shown or searched for.
            if (DateTimeExtensions.SecondsSince(_lastTimeClickedSpectate, 1) < 0.5 || Toolkit.IsEnteringMatch || Toolkit.IsShowingMatch || Toolkit.IsLookingForMatch)
            {
                return;
            }

            _lastTimeClickedSpectate = DateTime.Now;

            await SpinnerStartAsync("Fetching stream...");
            var matchResult = await App.Api.Spectate(matchId);
            await SpinnerStopAsync();

            // Only a successful result for a played match opens the stream. Popups are closed and
            // the last seen event index is reset to 0 before the match is shown.
            if (matchResult.ResultCode == ResultCode.Success && matchResult.MatchWasPlayed)
            {
                await Toolkit.CloseAllPopupsAsync(false);
                App.Pref.LastMatchEvtIdxSeen = 0;
                await Toolkit.ShowMatchAsync(matchResult, true, false, true);
            }
            else if (matchResult.ResultCode == ResultCode.SpectateMatchNotFound)
            {
                await Popup("Match expired", "Sorry, this match is no longer live!");
            }
            else if (matchResult.ResultCode == ResultCode.SpectateDisabledWhileHasFriendlyInvite)
            {
                await Popup("Friendly pending", "You have a friendly match invite pending. To spectate a match, first cancel or play your friendly.");
            }
            else
            {
                await HandleError(matchResult);
            }
        }

        private async void AcceptFriendly(Guid friendlyMatchId, Guid entryId)
        {
            // Accepting requires at least one regular match played, and a known club info.
            if (ClubInfo == null || ClubInfo.NumGamesPlayed < 1)
            {
                await Popup("Requirements not met", "You must first play a regular match");
                return;
            }

            Toolkit.ShouldKeepSpinning = true;

            await SpinnerStartAsync("Accepting...");
            var result = await App.Api.AcceptFriendlyInvite(friendlyMatchId);
            // An expired or missing invite deletes the stored entry and removes its card. The
            // removal takes the lock, as the removal helper requires.
            if (result.ResultCode == ResultCode.PubFriendlyMatchExpired || result.ResultCode == ResultCode.PubFriendlyInviteNotFound)
            {
                await Popup("Invite expired", "This invite has expired.");

                await Toolkit.DeletePubChatEntryAsync(entryId);
                using (await _asyncLock.LockAsync())
                {
                    await TryRemoveViewNeedsWrappingLock(CreateAutomationIdForFriendly(SharedConsts.ChatLinkType.FriendlyInvite, friendlyMatchId));
                }
            }
            else if (result.ResultCode == ResultCode.PubYouHaveAnotherFriendlyPending)
            {
                await Popup("Another match pending", "To accept another's match invite, you must first withdraw your own match invitation.");
            }
            else if (result.ResultCode == ResultCode.PubCantFriendlyMatchYourselfDude)
            {
                await Popup("Gooby pls...", string.Empty);
            }
            else if (await ContinueWithAsync(result, true))
            {
                // On success the pub info refresh runs at once, and popups are kept from closing
                // for 15 seconds.
                await App.PeriodicRefreshService.RunNow("PubInfoRefresh");
                Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(15);
                await PopupSuccess("Invite accepted! Please stand by...");
            }
        }

        private async void WithdrawFriendly(Guid friendlyMatchId, Guid entryId)
        {
            var result = await Api.CancelFriendlyInvite(friendlyMatchId);
            // An invite that is already gone counts as withdrawn, so its entry and card are still
            // removed; any other failure stops after ContinueWithAsync handles it.
            var isInviteGone = result.ResultCode == ResultCode.PubFriendlyMatchExpired || result.ResultCode == ResultCode.PubFriendlyInviteNotFound;
            if (!isInviteGone && !await ContinueWithAsync(result, false))
            {
                return;
            }

            // Deletes the stored invite entry, then removes its card under the lock as the removal
            // helper requires.
            await Toolkit.DeletePubChatEntryAsync(entryId);
            using (await _asyncLock.LockAsync())
            {
                await TryRemoveViewNeedsWrappingLock(CreateAutomationIdForFriendly(SharedConsts.ChatLinkType.FriendlyInvite, friendlyMatchId));
            }
        }
    }
}
