/*
 * Schedules local device notifications for game events through a platform INotificationManager
 * resolved from the Xamarin.Forms DependencyService. Each ConsiderNotifying method checks a user
 * preference in Pref and a club or tournament time, turns server UTC ticks into local time, and
 * calls Notify with a fixed id for that event kind. Notify removes the earlier notification with
 * the same id before sending. Tapping a notification raises NotificationReceived, which refreshes
 * club info; the handler is attached in the constructor and removed on Dispose. Without a manager,
 * every call does nothing.
 */
using System;
using System.Linq;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Xamarin.Forms;

namespace Sidelines.App.Service;

public class Notifications : ServiceBase, IDisposable
{
    /// <summary>
    /// Notify reads these ids with int.Parse, so they must stay integer strings.
    /// </summary>
    private const string NotifIdStadiumUpgradeComplete = "101";
    private const string NotifIdUpcomingTournamentMatch = "102";
    private const string NotifIdScoutingMissionComplete = "103";
    private const string NotifIdSponsorshipDealExpiresSoon = "104";
    private const string NotifIdFreeTokensReady = "105";
    private const string NotifIdFreeTrainingReady = "106";

    private readonly INotificationManager? _notificationManager;

    public Notifications()
    {
        // If resolving the manager throws, the error is logged and the manager stays null, so no
        // notifications are sent.
        try
        {
            _notificationManager = DependencyService.Get<INotificationManager>();
            if (_notificationManager != null)
            {
                _notificationManager.NotificationReceived += OnNotificationClicked;
            }
        }
        catch (Exception e)
        {
            Toolkit.LogException(e);
        }
    }

    public void Dispose()
    {
        Cleanup();
    }

    /// <summary>
    /// Detaching the handler stops the manager's event from keeping a delegate to this instance.
    /// </summary>
    private IDisposable Cleanup()
    {
        if (_notificationManager != null)
        {
            _notificationManager.NotificationReceived -= OnNotificationClicked;
        }

        return this;
    }

    private void Notify(string title, string body, string id, DateTime? when)
    {
        // A time already past, or less than 0.1 s away, is sent as null instead of a past time.
        if (when.HasValue && when.Value < DateTime.Now.AddSeconds(.1))
        {
            when = null;
        }

        if (_notificationManager != null)
        {
            try
            {
                // The earlier notification with this id is cleared before the new one is sent.
                // Errors from parsing or from the platform are logged and not rethrown.
                _notificationManager.DeleteNotification(int.Parse(id));
                _notificationManager.SendNotification(title, body, id, when);
            }
            catch (Exception e)
            {
                Toolkit.LogException(e);
            }
        }
    }

    private void OnNotificationClicked(object? sender, EventArgs e)
    {
        // A club refresh runs only when event args are present and the configured server host is
        // at least 5 characters long.
        if (_notificationManager != null &&
            e != null &&
            Pref?.ServerHost?.Length >= 5)
        {
            Data.UpdateClubInfo();
        }
    }

    public void ConsiderNotifyingNewTournamentMatch(Domain.Tournament.TournamentVm tournament, Guid myPublicManagerGuid)
    {
        if (!Pref.NotifyAboutUpcomingTournamentMatch)
            return;

        if (tournament == null || !tournament.HasStarted || tournament.HasEnded || tournament.NumJoined < 1 || myPublicManagerGuid.NotValid() || Toolkit == null)
            return;

        var nextMatchTime = DateTime.MinValue;
        string? fixtureTag = null;
        string? opponentName = null;

        if (tournament.HasJoined)
        {
            // Endgame rounds are preferred, then PlayoffBranch rounds, then an empty set. The
            // lowest-numbered incomplete round is chosen; with none, the group stage is searched
            // instead.
            var knockoutRounds = (tournament.Endgame?.Rounds ?? tournament.PlayoffBranch?.Rounds ?? []);
            var currentRound = knockoutRounds
                .Where(r => r != null)
                .OrderBy(r => r.RoundNumber)
                .FirstOrDefault(r => !r.IsComplete);
            if (currentRound != null)
            {
                var match = currentRound.Fixtures?.FirstOrDefault(f => f.Team1PublicMgrId == myPublicManagerGuid || f.Team2PublicMgrId == myPublicManagerGuid);
                if (match != null)
                {
                    // The tag combines the round number and both manager ids, for example
                    // "3_<id1>_<id2>". It is compared with the last stored tag so one fixture
                    // triggers one reminder.
                    fixtureTag = $"{currentRound.RoundNumber}_{match.Team1PublicMgrId}_{match.Team2PublicMgrId}";
                    nextMatchTime = Toolkit.ServerUtcTicksToLocalTime(tournament.NextMatchTimeUtcTicks);
                    var opponentPublicMgrId = match.Team1PublicMgrId == myPublicManagerGuid ? match.Team2PublicMgrId : match.Team1PublicMgrId;
                    // The opponent's team name is looked up in the Endgame teams first, then in
                    // the PlayoffBranch teams.
                    opponentName = tournament.Endgame?.Teams?.FirstOrDefault(t => t.PublicManagerGuid == opponentPublicMgrId)?.Team ?? tournament.PlayoffBranch?.Teams?.FirstOrDefault(t => t.PublicManagerGuid == opponentPublicMgrId)?.Team;
                }
            }
            else
            {
                var groupRounds = tournament.Group?.Rounds;
                // Group rounds are taken in stored order, not sorted by round number.
                var currentGroupRound = groupRounds?.FirstOrDefault(r => !r.IsComplete);
                var groupFixtures = currentGroupRound?.Fixtures;
                var match = groupFixtures?.FirstOrDefault(f => f.Team1PublicMgrId == myPublicManagerGuid || f.Team2PublicMgrId == myPublicManagerGuid);
                if (match != null)
                {
                    fixtureTag = $"{currentGroupRound!.RoundNumber}_{match.Team1PublicMgrId}_{match.Team2PublicMgrId}";
                    nextMatchTime = Toolkit.ServerUtcTicksToLocalTime(tournament.NextMatchTimeUtcTicks);
                    var opponentPublicMgrId = match.Team1PublicMgrId == myPublicManagerGuid ? match.Team2PublicMgrId : match.Team1PublicMgrId;
                    opponentName = tournament.Group?.Teams?.FirstOrDefault(t => t.PublicManagerGuid == opponentPublicMgrId)?.Team;
                }
            }
        }

        // If no fixture was found for this manager or the opponent has no name, nothing is
        // scheduled.
        if (nextMatchTime == DateTime.MinValue || opponentName.IsEmpty())
            return;

        // The reminder is 2 hours before the match. For a 20:00 match, remindAt is 18:00; if the
        // time is now 17:59:30, remindAt is under a minute away and no reminder is sent.
        var remindAt = nextMatchTime.AddHours(-2);
        if (remindAt < DateTime.Now.AddMinutes(1))
            return;

        if (fixtureTag == Pref.LastTournamentMatchNotifiedAbout)
            return;

        // The tag is saved before Notify runs, so the fixture counts as notified even if sending
        // then fails.
        Pref.LastTournamentMatchNotifiedAbout = fixtureTag;
        Notify("Tournament", "Match vs " + opponentName + " " + nextMatchTime.ShortDateTime(), NotifIdUpcomingTournamentMatch, when: remindAt);
    }

    public void ConsiderNotifyingStadiumUpgradeComplete()
    {
        if (!Pref.NotifyAboutStadiumUpgradeComplete)
            return;

        // Schedules only when the finish time is more than 20 s ahead. A null ClubInfo or Stadium
        // makes the lifted comparison false. The notification fires 5 s after the upgrade
        // finishes.
        if (ClubInfo?.Stadium?.StadiumFinishedUpgradingTimeUtcTicks > DateTime.UtcNow.AddSeconds(20).Ticks)
        {
            Notify("Stadium", "Capacity upgrade complete!",
                id: NotifIdStadiumUpgradeComplete,
                when: Toolkit.ServerUtcTicksToLocalTime(ClubInfo.Stadium.StadiumFinishedUpgradingTimeUtcTicks).AddSeconds(5));
        }
    }

    public void ConsiderNotifyingScoutingMissionComplete()
    {
        if (!Pref.NotifyAboutScoutingMissionComplete)
            return;

        // Same rule as the stadium case, with a 10 s delay after the mission finishes.
        if (ClubInfo?.ScoutingMissionFinishTimeUtcTicks > DateTime.UtcNow.AddSeconds(20).Ticks)
        {
            Notify("Assistant", "Scouting mission finished",
                id: NotifIdScoutingMissionComplete,
                when: Toolkit.ServerUtcTicksToLocalTime(ClubInfo.ScoutingMissionFinishTimeUtcTicks).AddSeconds(10));
        }
    }

    public void ConsiderNotifyingFreeTrainingReady()
    {
        if (!Pref.NotifyAboutFreeTrainingReady)
            return;

        if (ClubInfo?.NextTokenFreeTrainingTimeUtcTicks > DateTime.UtcNow.AddSeconds(20).Ticks)
        {
            Notify("Assistant", "The lads are eager to improve their skills further",
                id: NotifIdFreeTrainingReady,
                when: Toolkit.ServerUtcTicksToLocalTime(ClubInfo.NextTokenFreeTrainingTimeUtcTicks).AddSeconds(10));
        }
    }

    public void ConsiderNotifyingSponsorshipDealExpiresSoon()
    {
        if (!Pref.NotifyAboutSponsorDealExpiry || App.Data?.MySponsorDeal?.SponsorDeal == null)
            return;

        const int notifyAheadHours = 12;
        // Fires 12 hours before expiry, and only if expiry is more than 12 h 1 min away. Expiry in
        // 12 h 30 min schedules the notice in 30 min; expiry in 6 h schedules nothing.
        var dt = Toolkit.ServerUtcTicksToLocalTime(App.Data.MySponsorDeal.SponsorDeal.DealExpiryTimeUtcTicks);
        if (dt > DateTime.Now.AddHours(notifyAheadHours).AddMinutes(1))
        {
            Notify("Assistant", "Your sponsorship is about to expire",
                id: NotifIdSponsorshipDealExpiresSoon,
                when: dt.AddHours(-notifyAheadHours));
        }
    }

    public void ConsiderNotifyingFreeTokensAt(DateTime dateTime)
    {
        if (!Pref.NotifyFreeTokensReady)
            return;

        // The time is passed unchanged; a time already past is sent as null by Notify.
        Notify("Accountant", "Today's free tokens are ready 👌", NotifIdFreeTokensReady, dateTime);
    }

}
