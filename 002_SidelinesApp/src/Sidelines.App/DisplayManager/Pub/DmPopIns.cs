/*
 * Keeps a small grid of at most three pop-in cards for recent pub chat entries about a member
 * starting a match or a members' match completing. Each pub chat change, and a throttled clean-up
 * signal, triggers UpdatePopins, which works under an async lock. It purges expired match entries
 * from the chat store, drops entries for matches the user has replays of, keeps those still inside
 * their display window newest first, and writes them into reusable DmPopInEntry items created
 * through the supplied view factory. Items beyond the shown count are marked as holding no data
 * rather than removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;
using Color = Xamarin.Forms.Color;

namespace Sidelines.App.DisplayManager.Pub
{
    /// <summary>
    /// Bindable state of one reused pop-in card; UpdatePopins sets HasData true once it fills an
    /// item and false for surplus items, so HasData tells which items currently hold an entry.
    /// </summary>
    public class DmPopInEntry : ElroFenGridItemEntry
    {
        private bool _hasData;
        private bool _isPubMemberStartedMatch;
        private bool _isMatchResult;
        private Guid _entryId;
        private Guid _matchId;
        private string _homeTeam;
        private string _awayTeam;
        private int _homeScore;
        private int _awayScore;
        private Color _homeScoreColor;
        private Color _awayScoreColor;

        public override bool HasData
        {
            get => _hasData;
            set => SetProperty(ref _hasData, value);
        }
        
        public bool IsPubMemberStartedMatch
        {
            get => _isPubMemberStartedMatch;
            set => SetProperty(ref _isPubMemberStartedMatch, value);
        }
        
        public bool IsMatchResult
        {
            get => _isMatchResult;
            set => SetProperty(ref _isMatchResult, value);
        }
        
        public Guid EntryId
        {
            get => _entryId;
            set => SetProperty(ref _entryId, value);
        }
        
        public Guid MatchId
        {
            get => _matchId;
            set => SetProperty(ref _matchId, value);
        }
        
        public string HomeTeam
        {
            get => _homeTeam;
            set => SetProperty(ref _homeTeam, value);
        }
        
        public string AwayTeam
        {
            get => _awayTeam;
            set => SetProperty(ref _awayTeam, value);
        }
        
        public int HomeScore
        {
            get => _homeScore;
            set => SetProperty(ref _homeScore, value);
        }
        
        public int AwayScore
        {
            get => _awayScore;
            set => SetProperty(ref _awayScore, value);
        }
        
        /// <summary>
        /// Green for the side ahead, red for the side behind, white for both sides on a draw; both
        /// colours are set together in UpdatePopins.
        /// </summary>
        public Color HomeScoreColor
        {
            get => _homeScoreColor;
            set => SetProperty(ref _homeScoreColor, value);
        }
        
        public Color AwayScoreColor
        {
            get => _awayScoreColor;
            set => SetProperty(ref _awayScoreColor, value);
        }
    }
    
    
    public class DmPopIns : ElroFenGridItemEntryCollection<DmPopInEntry>
    {
        /// <summary>
        /// Passed to RequireItemCountAsync whenever the grid needs its item count brought up to the
        /// number of entries to show.
        /// </summary>
        private readonly Func<Task> _createViewFunc;
        /// <summary>
        /// Caps how many entries GetPopInsToShowAsync returns, and therefore how many items the
        /// grid is asked for.
        /// </summary>
        private const int MaxNumPopInsToShow = 3;
        /// <summary>
        /// Local time of the latest UpdatePopins start; starts at the DateTime default, so the
        /// first clean-up signal always passes the 5-second check.
        /// </summary>
        private DateTime _lastPopInUpdateTime;
        /// <summary>
        /// Serializes UpdatePopins runs with each other and with the delete in DeleteChatEntryId,
        /// so item writes from two runs never interleave.
        /// </summary>
        private readonly AsyncLock _updatePopinsLock = new AsyncLock();


        public DmPopIns(Func<Task> createViewFunc)
            : base(0)
        {
            _createViewFunc = createViewFunc;
            
            // UpdatePopins is async void, so this handler returns at once and the recompute queues
            // on the lock.
            Data.OnPubChatChanged += (sender, args) => UpdatePopins();

            Data.OnPubShouldCleanPopIns += (sender, args) =>
            {
                // Throttle: a clean-up signal 3 s after the last update is ignored, one 6 s after
                // triggers a refresh.
                if (_lastPopInUpdateTime.SecondsSince() > 5)
                {
                    UpdatePopins();        
                }
            };
        }
        
        
        private async void UpdatePopins()
        {
            // Stamped before waiting on the lock as well as inside it, so clean-up signals that
            // arrive while a run is queued are throttled too.
            _lastPopInUpdateTime = DateTime.Now;
            using (await _updatePopinsLock.LockAsync())
            {
                _lastPopInUpdateTime = DateTime.Now;
                var entriesToShow = await GetPopInsToShowAsync();

                // The loop below indexes Items up to entriesToShow.Count, so this call must leave
                // at least that many items.
                await RequireItemCountAsync(entriesToShow.Count, _createViewFunc);

                int i = 0;
                for (; i < entriesToShow.Count; i++)
                {
                    var item = Items[i];
                    var entry = entriesToShow[i];
                    // Items are matched index by index, so an item already showing the same entry
                    // is skipped, while a shift in order rewrites every shifted item.
                    if (item.HasData && item.EntryId == entry.EntryId) continue;
                    
                    item.IsMatchResult = entry.LinkType == Sidelines.Shared.SharedConsts.ChatLinkType.PubMembersMatchCompleted;
                    item.IsPubMemberStartedMatch = entry.LinkType == Sidelines.Shared.SharedConsts.ChatLinkType.PubMemberStartedMatch;
                    
                    item.EntryId = entry.EntryId;
                    item.MatchId = entry.MatchId;
                    
                    item.HomeTeam = entry.HomeTeam;
                    item.HomeScore = entry.HomeScore;
                    // E.g. home 2, away 1 gives home green and away red; 1–1 leaves both white.
                    item.HomeScoreColor =  entry.HomeScore > entry.AwayScore 
                        ? Domain.Styling.ColorGreen 
                        : entry.HomeScore < entry.AwayScore ? Domain.Styling.ColorRed : Domain.Styling.ColorWhite;
                    
                    item.AwayTeam = entry.AwayTeam;
                    item.AwayScore = entry.AwayScore;
                    item.AwayScoreColor =  entry.AwayScore > entry.HomeScore 
                        ? Domain.Styling.ColorGreen 
                        : entry.AwayScore < entry.HomeScore ? Domain.Styling.ColorRed : Domain.Styling.ColorWhite;

                    item.HasData = true;
                }

                // Continues from where i stopped: with 3 items and 1 entry, items 1 and 2 get
                // HasData false.
                for (; i < Items.Count; i++)
                {
                    Items[i].HasData = false;
                }
            }
        }


        /// <summary>
        /// Removes match-start and match-completed entries from the chat store once outside their
        /// window; other link types stay. Ids are collected first and deleted afterwards, so the
        /// store isn't changed while its copy is walked. With PubHidePopIns on,
        /// ShouldStillShowPopIn is false for all, so every such entry is deleted.
        /// </summary>
        private async void DeleteExpiredPopIns()
        {
            var idsToDelete = new List<Guid>();
            foreach (var entryVm in await Toolkit.GetPubChatEntriesCopyAsync())
            {
                if (entryVm.LinkType != Sidelines.Shared.SharedConsts.ChatLinkType.PubMemberStartedMatch 
                    && entryVm.LinkType != Sidelines.Shared.SharedConsts.ChatLinkType.PubMembersMatchCompleted) continue; 
                if (ShouldStillShowPopIn(entryVm)) continue;
                
                idsToDelete.Add(entryVm.EntryId);
            }

            foreach (var entryId in idsToDelete)
            {
                await Toolkit.DeletePubChatEntryAsync(entryId);        
            }
        }
        
        
        private async Task<List<PubChatEntryVm>> GetPopInsToShowAsync()
        {
            // Not awaited, so deletions may still be running when the chat copy is read below; the
            // ShouldStillShowPopIn filter applies the same window either way.
            DeleteExpiredPopIns();
            
            // An empty result makes UpdatePopins blank every item.
            if (Pref.PubHidePopIns)
            {
                return new List<PubChatEntryVm>();
            }
            var replays = await Toolkit.GetReplaysCopyAsync();
            // With no replays the set is empty and nothing is excluded by match id.
            var myReplayMatchIds = replays.HasItems() 
                ? replays.Select(r => r.MatchId).ToHashSet()
                : new HashSet<Guid>();
            
            var chatCopy = await Toolkit.GetPubChatEntriesCopyAsync();
            // Newest by server timestamp first, at most MaxNumPopInsToShow.
            return chatCopy.Where(x => !myReplayMatchIds.Contains(x.MatchId) && ShouldStillShowPopIn(x))
                .OrderByDescending(x => x.TimestampUtcTicks)
                .Take(MaxNumPopInsToShow)
                .ToList();
        }


        /// <summary>
        /// Age is now minus the server ticks converted to local time. Match-start entries show for
        /// under 40 s, completed-match entries for under 30 s, and any other link type never shows;
        /// e.g. a completed entry 35 s old is hidden and deleted on the next purge.
        /// </summary>
        private bool ShouldStillShowPopIn(PubChatEntryVm entry)
        {
            if (Pref.PubHidePopIns)
            {
                return false;
            }
            if (entry.LinkType == Sidelines.Shared.SharedConsts.ChatLinkType.PubMemberStartedMatch)
            {
                return DateTime.Now.Subtract(Toolkit.ServerUtcTicksToLocalTime(entry.TimestampUtcTicks)).TotalSeconds < 40;
            }
            if (entry.LinkType == Sidelines.Shared.SharedConsts.ChatLinkType.PubMembersMatchCompleted)
            {
                return DateTime.Now.Subtract(Toolkit.ServerUtcTicksToLocalTime(entry.TimestampUtcTicks)).TotalSeconds < 30;
            }
            return false;
        }
        
        
        /// <summary>
        /// Deletes under the same lock so it cannot overlap a running UpdatePopins, then calls
        /// UpdatePopins after releasing it, since UpdatePopins acquires that lock itself.
        /// </summary>
        public async void DeleteChatEntryId(Guid entryId)
        {
            using (await _updatePopinsLock.LockAsync())
            {
                await Toolkit.DeletePubChatEntryAsync(entryId);
            }
            
            UpdatePopins();
        }
    }
}
