/*
 * Keeps a local inbox of at most 15 messages in Pref.LocalMessages, with one async lock around
 * every read and change so concurrent calls cannot interleave. Public methods take the lock and
 * then work on the list from GetMessagesNoLock. The private add path skips near-duplicates,
 * appends, sorts by received time, trims to the newest 15, saves, sets the new-messages flag and
 * raises change events. The CreateMsg methods build fixed texts for game events and send them
 * through that path; some first wait for club info to load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Sidelines.App.Extensions;
using Sidelines.Shared;
using Sidelines.ViewModels;

namespace Sidelines.App.Service;

public class MessageService : ServiceBase
{
    public async Task<List<MessageVm>> GetMessagesAsync()
    {
        using (await _messageLock.LockAsync())
        {
            return GetMessagesNoLock();
        }
    }

    /// <summary>
    /// Must be called while holding _messageLock; callers change the returned list and then assign
    /// it back to Pref.LocalMessages.
    /// </summary>
    private List<MessageVm> GetMessagesNoLock()
    {
        return Pref.LocalMessages ?? new List<MessageVm>();
    }

    /// <summary>
    /// The timestamp defaults to the current UTC ticks; passing customReceivedTimeUtcTicks lets a
    /// caller set an earlier or later time.
    /// </summary>
    public Task AddMessageAsync(string text, bool flagAsNew = false, long? customReceivedTimeUtcTicks = null)
    {
        var entry = new MessageVm
        {
            Id = Guid.NewGuid().ToString(),
            ReceivedUtcTicks = customReceivedTimeUtcTicks ?? DateTime.UtcNow.Ticks,
            Text = text
        };

        return AddMessageAsync(entry, flagAsNew);
    }

    /// <summary>
    /// This single lock is shared by the read, add and delete paths.
    /// </summary>
    private readonly AsyncLock _messageLock = new();

    private async Task AddMessageAsync(MessageVm entry, bool flagAsNew)
    {
        using (await _messageLock.LockAsync())
        {
            var messages = GetMessagesNoLock();

            // An entry is a duplicate when a stored message has identical text and a received time
            // within 10 seconds either way. Same text at 12:00:00 and 12:00:08 differs by 8 s and
            // is skipped; at 12:00:15 it differs by 15 s and is added. An empty list makes All
            // true, so the entry is added.
            var isNew = messages.All(x => x.Text != entry.Text || Math.Abs(Toolkit.ServerUtcTicksToLocalTime(x.ReceivedUtcTicks).Subtract(Toolkit.ServerUtcTicksToLocalTime(entry.ReceivedUtcTicks)).TotalSeconds) > 10);
            if (!isNew)
                return;

            messages.Add(entry);
            // An ascending sort followed by TakeLast keeps the 15 newest. A 16th message drops the
            // oldest, and a backdated entry older than all 15 stored ones is dropped at once.
            Pref.LocalMessages = messages
                .OrderBy(c => c.ReceivedUtcTicks)
                .TakeLast(15)
                .ToList();

            // The OR-assignment means an unflagged message never clears a flag that is already
            // set.
            Toolkit.HasNewMessages |= flagAsNew;

            // Both events are raised while the lock is still held, after the list has been saved.
            Data.NotifyMessagesChanged();
            Data.NotifyNewMessage();
        }
    }

    public async Task DeleteAllMessagesAsync()
    {
        using (await _messageLock.LockAsync())
        {
            Pref.LocalMessages = [];
        }
    }

    public async Task DeleteMessageAsync(string id)
    {
        using (await _messageLock.LockAsync())
        {
            var messages = GetMessagesNoLock();

            // Only the first entry with a matching id is removed; an unknown id leaves storage
            // untouched.
            var index = messages.FindIndex(m => m.Id == id);
            if (index < 0)
                return;

            messages.RemoveAt(index);
            Pref.LocalMessages = messages;
        }
    }

    public async void CreateMsgPromoted()
    {
        await AddMessageAsync("Congratulations on your promotion!", flagAsNew: true);
    }

    public async void CreateMsgRelegated()
    {
        await AddMessageAsync("Unfortunately, your team got relegated after the last season. Better luck this season!", flagAsNew: true);
    }

    public Task CreateMsgScoutMissionDone()
    {
        return AddMessageAsync("Your assistant's scouting mission report is ready.", flagAsNew: true);
    }

    public async void CreateMsgStadiumUpgradeComplete()
    {
        // Waits until stadium info reports a level above zero; if WaitFor returns false, no
        // message is added. The capacity is then derived from that level.
        if (!await Toolkit.WaitFor(() => ClubInfo.Stadium?.StadiumLevel > 0, nameof(CreateMsgStadiumUpgradeComplete) + " stadium info"))
            return;

        var capacity = Shared.FormulaService.GetStadiumCapacityAtLevel(ClubInfo.Stadium!.StadiumLevel);
        await AddMessageAsync($"The stadium capacity upgrade to {capacity.NiceNumber()} seats is complete!", flagAsNew: true);
    }

    public Task CreateMsgSkillsCanDecreaseDueToBadEconomy()
    {
        return AddMessageAsync(Texts.Match.WarnSkillsCanDecreaseDueToBadEconomy.Single(), flagAsNew: true);
    }

    public async void CreateMsgYouAreTheNewPubOwner()
    {
        if (!await Toolkit.WaitFor(() => !string.IsNullOrEmpty(ClubInfo.Pub), nameof(CreateMsgStadiumUpgradeComplete) + " stadium info"))
            return;

        await AddMessageAsync($"You are now the owner of the pub '{ClubInfo.Pub}'", flagAsNew: true);
    }

    public Task CreateMsgYouWereKickedFromPub()
    {
        return AddMessageAsync("Oh no! You were kicked from your pub!", flagAsNew: true);
    }

    public Task CreateMsgSponsorshipExpired()
    {
        return AddMessageAsync("Your sponsorship deal has expired", flagAsNew: true);
    }

    public Task CreateMsgNewSeasonMission()
    {
        // When ClubInfo is null, the lifted comparison is false, so the message is still added and
        // the target is written as empty text.
        if (ClubInfo?.D1SeasonMissionTarget < 1)
            return Task.CompletedTask;

        return AddMessageAsync("A new season mission was unlocked!" +
                               Environment.NewLine + $"Reach {ClubInfo?.D1SeasonMissionTarget} Score{Environment.NewLine}" +
                               Environment.NewLine + "Season missions display at the League tab, season rewards box.", flagAsNew: true);
    }

    public async Task OnReceivedNewMessagesFromServerAsync(IEnumerable<MessageVm> messages)
    {
        foreach (var m in messages)
        {
            // Each message gets a new local id, replacing any id it came with. Adds are awaited
            // one at a time, so each duplicate check already sees the message added before it.
            m.Id = Guid.NewGuid().ToString();
            await AddMessageAsync(m, flagAsNew: true);
        }
    }

    public async void CreateMsgWarnLowEco()
    {
        await AddMessageAsync("Club Economy Rating low!" +
                        Environment.NewLine + Environment.NewLine + "Your club's long term economy might be in danger. Click the yellow 'Eco' link above to read more about economy.", flagAsNew: true);
    }
}
