/*
 * Toolkit is an app-wide service that holds shared UI and session state and bundles helpers used
 * across pages: server-time conversion, vibration, dialogs and toasts, main-thread popup handling,
 * and logging to App Center. Several small histories are read lazily from Pref JSON, kept in
 * memory, trimmed to a fixed size and written back; these are pub chat entries, match replays,
 * rating history, daily stats and favourite players. Chat and replay access go through separate
 * AsyncLocks, and the NoLock helpers must only run while the matching lock is held. The launch id
 * captured at construction lets WaitFor stop polling once ExitApplication writes a new id.
 * DontClosePopupsBefore links ShowPopup, its progress updater and the close methods as a minimum
 * display window, and Tele keeps a short trail attached to reports from LogException and LogText.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Nito.AsyncEx;
using Rg.Plugins.Popup.Services;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using static Sidelines.App.Domain.Styling;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Page.Match;
using Sidelines.Shared;
using Sidelines.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Service
{
	public class Toolkit : ServiceBase
	{
		/// <summary>
		/// VersionName and VersionNumber are written together as the Version property of every
		/// report built by GetLogInfoDict.
		/// </summary>
		public const short VersionNumber = 3485;
		public const string VersionName = "3.48";

		private readonly LocalCache _cache;
		private const string PrefKeyLastMatch = "sl_lastmatch";
		private const int VibrationTimeRequestReceived = 100;
		private const int VibrationTimeError = 500;
		public ElroFenContentPage BootPageDebug => App.Page.HomeTabOverview;
		private const int MaxNumChatEntriesToStore = 300;
		private const int MinNumChatEntriesToStore = 250;
		public DateTime LastTimeOpenedPopup { get; set; } = DateTime.Now;
		public DateTime LastPageOrTabSwitchTime { get; set; } = DateTime.Now;
		/// <summary>
		/// Replaced wholesale by DeserializeClaimedMeritIds(ClubInfoVm) on a successful parse; it
		/// starts as an empty set before any club info is parsed.
		/// </summary>
		public HashSet<int> ClaimedMeritIds { get; private set; } = new HashSet<int>();
		/// <summary>
		/// Static, so one restart window is shared by every Toolkit instance;
		/// RestartApplicationAsync sets it five seconds ahead and JustRestarted compares it with
		/// the current UTC time.
		/// </summary>
		public static DateTime IsOngoingRestartUntilUtc { get; set; }
		public bool ShouldKeepSpinning { get; set; }
		public DateTime DontClosePopupsBefore { get; set; }
		public DateTime DontClosePopupsOnEnteringMatchUntilUtc { get; set; }
		public DateTime DontAllowBackBeforeUtc { get; set; }
		public const double NumSecToDelayWorkAfterNavigate = 1.0;
		public DateTime DelayWorkUntil { get; set; }
		public DateTime ForceCanWorkUntil { get; set; }
		public bool IsShowingMatch { get; set; }
		public bool IsOnTournamentPage { get; set; }
		public bool IsInPub { get; set; }
		public bool IsOnMaintenancePage { get; set; }
		public bool IsWaitingForMatchQueueCall { get; set; }
		public bool IsLookingForMatch { get; set; }
		public DateTime IsEnteringMatchUntilUtc { get; set; }
		/// <summary>
		/// True only while IsEnteringMatchUntilUtc lies ahead of the current UTC time, so setting
		/// that deadline acts as a flag that clears itself when the time passes.
		/// </summary>
		public bool IsEnteringMatch => IsEnteringMatchUntilUtc > DateTime.UtcNow;
		public bool HasNewMessages { get; set; }
		public ElroFenContentPage CurrentPage { get; set; }
		public bool IsAppVersionOld { get; set; }
		public MatchResultVm LastMatch { get; set; }
		public double Width1Percent { get; set; }
		public double Height1Percent { get; set; }
		/// <summary>
		/// Added to server UTC times by AdjustForServerClientTimeDifference; for example +3 s turns
		/// a server time of 12:00:00 UTC into 12:00:03 UTC before conversion to local time.
		/// </summary>
		public TimeSpan TimeAheadOfServer { get; set; } = TimeSpan.Zero;
		public string DefaultServerHost => Pref.DefaultServerHost;
		/// <summary>
		/// Launch id read once at construction; WaitFor compares it with Pref.LatestLaunchId and
		/// stops waiting once ExitApplication has written a new id.
		/// </summary>
		private string StartedForLaunchId { get; }
		/// <summary>
		/// Minutes and seconds of the construction time, for example "0732" for 14:07:32, used as a
		/// short tag in LogExec messages.
		/// </summary>
		private readonly string _shortInstanceName = DateTime.Now.ToString("mmss");
		/// <summary>
		/// Built by reflection from ResultCode's fields, mapping each value to its field name; the
		/// unboxing cast needs every field to hold an int, and ToDictionary throws at construction
		/// if two fields share a value.
		/// </summary>
		private readonly Dictionary<int, string> _resultCodeNames = typeof(ResultCode).GetFields().ToDictionary(x => (int)x.GetValue(null), x => x.Name);
		/// <summary>
		/// Filled lazily by GetPubChatEntriesNoLock and only touched while _pubChatEntryAsyncLock
		/// is held.
		/// </summary>
		private List<PubChatEntryVm> _pubChatEntries;
		private readonly AsyncLock _pubChatEntryAsyncLock = new AsyncLock();
		private readonly AsyncLock _lockReplays = new AsyncLock();
		/// <summary>
		/// Replay cache filled by GetReplaysNoLock and replaced by SaveReplayAsync, guarded by
		/// _lockReplays.
		/// </summary>
		private List<MatchReplay> _replays;
		/// <summary>
		/// Backing caches for IsWideScreen and IsTallScreen; null until the first read.
		/// </summary>
		private bool? _isWideScreen;
		private bool? _isTallScreen;

		public Toolkit(LocalCache cache)
		{
			_cache = cache;
			StartedForLaunchId = Pref.LatestLaunchId;
		}

		public double GetTimeOnCurrentTabInSec()
		{
			return DateTime.Now.Subtract(LastPageOrTabSwitchTime).TotalSeconds;
		}

		private bool JustRestarted()
		{
			return IsOngoingRestartUntilUtc > DateTime.UtcNow;
		}

		private readonly object _trainerIdListLock = new object();
		private List<short> _trainerIds = new List<short>();

		/// <summary>
		/// Swaps the whole list under _trainerIdListLock, and only when the JSON parses, so a bad
		/// payload leaves the previous ids in place.
		/// </summary>
		public void DeserializeTrainerIds(ClubInfoVm clubInfoVm)
		{
			List<short> trainerIds;
			if (JsonTools.TryFromJson(clubInfoVm.TrainerIdsJson, out trainerIds))
			{
				lock (_trainerIdListLock)
				{
					_trainerIds = trainerIds;
				}
			}
		}

		public List<short> GetTrainerIdListCopy()
		{
			lock (_trainerIdListLock)
			{
				// Returns a new list so callers can enumerate or modify it outside the lock; a
				// null field yields an empty copy.
				return new List<short>(_trainerIds ?? new List<short>());
			}
		}

		/// <summary>
		/// Keeps the existing set when the club info JSON fails to parse.
		/// </summary>
		public void DeserializeClaimedMeritIds(ClubInfoVm clubInfoVm)
		{
			HashSet<int> claimedMeritIds;
			if (JsonTools.TryFromJson(clubInfoVm.ClaimedMeritIdsJson, out claimedMeritIds))
			{
				ClaimedMeritIds = claimedMeritIds;
			}
		}
		/// <summary>
		/// Unlike the overload above, this leaves ClaimedMeritIds untouched and returns an empty
		/// set when parsing fails.
		/// </summary>
		public HashSet<int> DeserializeClaimedMeritIds(string claimedMeritIdsJson)
		{
            if (!JsonTools.TryFromJson(claimedMeritIdsJson, out HashSet<int> claimedMeritIds))
            {
                return new HashSet<int>();
            }
            return claimedMeritIds;
        }

        public async Task RestartApplicationAsync()
		{
			// Must guard against this because the restart can take a while, and during that time our thread should
			// not try to do anything else, such as launch more threads that call this restart.
			if (JustRestarted())
			{
				return;
			}

			// Claimed before the 200 ms delay, so a second call arriving in that window returns
			// early at the guard; the window lapses by itself after five seconds.
			IsOngoingRestartUntilUtc = DateTime.UtcNow.AddSeconds(5.0);

			App.IsBooting = true;

			await Task.Delay(200);

			await MainThread.InvokeOnMainThreadAsync(AndroidHooks.RecreateInternal);
		}

		public void ExitApplication()
		{
			App.IsBooting = true;
			// A fresh launch id makes any WaitFor still polling stop and return false, because it
			// differs from the id each instance captured at construction; the exit call is not
			// awaited.
			Pref.LatestLaunchId = Guid.NewGuid().ToString();
			MainThread.InvokeOnMainThreadAsync(AndroidHooks.ExitAppActionInternal);
		}

		public DateTime ServerUtcTicksToLocalTime(long ticks)
		{
			// Ticks below 1 are treated as missing and map to DateTime.MinValue; other values are
			// read as server UTC, shifted by TimeAheadOfServer and converted to local time.
			return ticks < 1 ? DateTime.MinValue : ServerUtcToLocalTime(new DateTime(ticks, DateTimeKind.Utc));
		}

		private DateTime ServerUtcToLocalTime(DateTime serverTimeUtc)
		{
			return AdjustForServerClientTimeDifference(serverTimeUtc).ToLocalTime();
		}

		private DateTime UtcTicksToUtcTime(long ticks)
		{
			return ticks < 1 ? DateTime.MinValue : new DateTime(ticks, DateTimeKind.Utc);
		}

		/// <summary>
		/// Simply the negation of the past check, so under the default 5 s margin a time only 3 s
		/// old still counts as in the future.
		/// </summary>
		public bool IsServerTimeUtcProbablyInTheFuture(long serverTimeUtcTicks, int minNumSecsAgoMustveExpired = 5)
		{
			return !IsServerTimeUtcProbablyInThePast(UtcTicksToUtcTime(serverTimeUtcTicks), minNumSecsAgoMustveExpired);
		}

		public bool IsServerTimeUtcProbablyInThePast(long serverTimeUtcTicks, int minNumSecsAgoMustveExpired = 5)
		{
			return IsServerTimeUtcProbablyInThePast(UtcTicksToUtcTime(serverTimeUtcTicks), minNumSecsAgoMustveExpired);
		}

		/// <summary>
		/// With the default 5 s, a server time that maps to 10:00:00 local counts as past only once
		/// the device clock passes 10:00:05.
		/// </summary>
		public bool IsServerTimeUtcProbablyInThePast(DateTime serverTimeUtc, int minNumSecsAgoMustveExpired = 5)
		{
			var localServerTime = ServerUtcToLocalTime(serverTimeUtc);
			var clientTime = DateTime.Now.AddSeconds(-minNumSecsAgoMustveExpired);

			return localServerTime < clientTime;
		}

		/// <summary>
		/// Buckets the time left: under 5 s (including already past) gives "&lt; 5s", under a
		/// minute gives seconds, under an hour minutes, and 10 to 24 hours whole hours; 1 to 10
		/// hours and a day or more fall through to the TimeSinceOrTo text, for example 5 hours or 2
		/// days.
		/// </summary>
		public string BuildShortCountdownText(long finishTimeUtcTicks)
		{
			var finishTime = ServerUtcTicksToLocalTime(finishTimeUtcTicks);
			var finish = finishTime.Subtract(DateTime.Now);
			var localTimeText = finishTime.TimeSinceOrTo(true, true);
			return finish.TotalSeconds < 5 ? "< 5s" :
				finish.TotalSeconds < 60 ? $"{finish.TotalSeconds.ToInt()}s" :
				finish.TotalMinutes < 60 ? $"{finish.TotalMinutes.ToInt()}m" :
				finish.TotalHours >= 10 && finish.TotalHours < 24 ? $"{finish.TotalHours.ToInt()}h" :
				$"{localTimeText}";
		}

		/// <summary>
		/// Every Vibrate helper funnels through here, so Pref.DisableVibrations silences all of
		/// them; durations are milliseconds as Xamarin.Essentials Vibration takes them.
		/// </summary>
		private void TryVibrate(double duration)
		{
			if (!Pref.DisableVibrations)
			{
				Vibration.Vibrate(duration);
			}
		}

		public void VibrateError()
		{
			TryVibrate(VibrationTimeError);
		}
		public void VibrateResponseSuccess()
		{
			TryVibrate(50);
		}

		public void VibrateRequestReceived()
		{
			TryVibrate(VibrationTimeRequestReceived);
		}

		public void VibrateLong()
		{
			TryVibrate(300);
		}

		public void VibrateSuperShort()
		{
			TryVibrate(10);
		}

		/// <summary>
		/// Resolves to true when the yes button is pressed; it is shown on
		/// Application.Current.MainPage, so a main page must be set.
		/// </summary>
		public Task<bool> RequestConfirmation(string title, string text = null, string yesText = "Yes", string noText = "No")
		{
			return Application.Current.MainPage.DisplayAlert(title, text, yesText, noText);
		}

		/// <summary>
		/// A null description becomes an empty string, maxLength -1 means no limit, and numbersOnly
		/// switches to the numeric keyboard; the task resolves to null when the prompt is
		/// cancelled.
		/// </summary>
		public Task<string> InputBox(string title, string description, string placeHolderText = null, string okText = "Ok", string cancelButton = "Cancel", string text = null, int maxLength = -1, bool numbersOnly = false)
		{
			var inputBox = Application.Current.MainPage.DisplayPromptAsync(title, description ?? string.Empty, okText, cancelButton, placeHolderText, maxLength, (numbersOnly ? Keyboard.Numeric : Keyboard.Default), text);
			return inputBox;
		}

		public string GetResultCodeDescription(int resultCode)
		{
			// Codes with no matching field fall back to their number as text.
			return _resultCodeNames.TryGetValue(resultCode, out var name) ? name : resultCode.ToString();
		}

		/// <summary>
		/// Width1Percent and Height1Percent start at 0 and must be set from the screen size first;
		/// with Width1Percent 3.6, percent 50 gives 180.
		/// </summary>
		public double WidthAsPercent(double percent)
		{
			return percent * Width1Percent;
		}

		public double HeightAsPercent(double percent)
		{
			return percent * Height1Percent;
		}

		/// <summary>
		/// DateTime.MinValue passes through unchanged as the no-time sentinel, which also keeps Add
		/// from going below the minimum date for a negative offset.
		/// </summary>
		public DateTime AdjustForServerClientTimeDifference(DateTime someServerTimeUtc)
		{
			return someServerTimeUtc == DateTime.MinValue ? DateTime.MinValue : someServerTimeUtc.Add(TimeAheadOfServer);
		}

		public FileImageSource Resource(string fileName)
		{
			return new FileImageSource {File = fileName};
		}

		/// <summary>
		/// A stored record from an earlier local date is replaced by a fresh one dated today; that
		/// fresh record is only persisted when AddDailyMatchStat writes it back.
		/// </summary>
		public DailyMatchStats GetTodaysMatchStats()
		{
			var dms = Pref.DailyMatchStats;
			if (dms == null || dms.Date != DateTime.Now.Date) // new day
			{
				dms = new DailyMatchStats {Date = DateTime.Now.Date};
			}
			return dms;
		}

		/// <summary>
		/// Polls every 100 ms via the VibrationTimeRequestReceived constant, so it can return up to
		/// about 100 ms after utcTime; a time already past returns at once.
		/// </summary>
		public async Task DelayUntilUtc(DateTime utcTime)
		{
			while (DateTime.UtcNow < utcTime)
			{
				await Task.Delay(VibrationTimeRequestReceived);
			}
		}

		/// <summary>
		/// For example 2-1 adds one win, 2 goals for and 1 against; 1-1 adds a draw; any lower
		/// score for adds a loss.
		/// </summary>
		public void AddDailyMatchStat(int numGoalsFor, int numGoalsAgainst)
		{
			var todaysMatchStats = GetTodaysMatchStats();

			var hasWon = numGoalsFor > numGoalsAgainst;
			var hasDrawn = numGoalsFor == numGoalsAgainst;

			if (hasWon)
			{
				todaysMatchStats.NumWins++;
			}
			else if (hasDrawn)
			{
				todaysMatchStats.NumDraws++;
			}
			else
			{
				todaysMatchStats.NumLosses++;
			}

			todaysMatchStats.NumGoalsFor += numGoalsFor;
			todaysMatchStats.NumGoalsAgainst += numGoalsAgainst;

			Pref.DailyMatchStats = todaysMatchStats;
		}

		/// <summary>
		/// A missing history yields an empty one with its list initialised; it is not saved until
		/// AddPlayerMatchRatingHistory writes it.
		/// </summary>
		public PlayerMatchRatingHistory GetPlayerMatchRatingHistory()
		{
			var playerMatchRatingHistory = Pref.PlayerMatchRatingHistory;
			if (playerMatchRatingHistory == null)
			{
				playerMatchRatingHistory = new PlayerMatchRatingHistory();
				playerMatchRatingHistory.MatchPerformances = new List<PlayerMatchRatingHistory.MatchPerf>();
			}
			return playerMatchRatingHistory;
		}
		/// <summary>
		/// Does nothing when either list has no items, or when a match with the same
		/// MatchTimeUtcTicks is already stored; the time, not matchId, is the duplicate key.
		/// </summary>
		public void AddPlayerMatchRatingHistory(Guid matchId, long matchTimeUtcTicks, string opponentName, List<PlayerPerformanceVm> performances, List<PlayerVm> players)
		{
			if (performances.NoItems() || players.NoItems())
			{
				return;
			}

			var prmh = GetPlayerMatchRatingHistory();

			if (prmh.MatchPerformances.HasItems() && prmh.MatchPerformances.Any(e => e.MatchTimeUtcTicks == matchTimeUtcTicks))
			{
				return;
			}

			var mp = new PlayerMatchRatingHistory.MatchPerf();
			mp.MatchTimeUtcTicks = matchTimeUtcTicks;
			mp.OpponentName = opponentName;
			mp.MatchId = matchId;

			// Performances whose PlayerGuid is not found in players are skipped; the rating stored
			// is RawPerformance.
			foreach (var perf in performances)
			{
				var player = players.FirstOrDefault(p => p.Guid == perf.PlayerGuid);
				if (player == null)
				{
					continue;
				}
				var playerRatingPerf = new PlayerMatchRatingHistory.MatchPerf.PlayerMatchPerfEntry();
				playerRatingPerf.PlayerGuid = player.Guid;
				playerRatingPerf.Rating = perf.RawPerformance;
				mp.MatchPerfEntries.Add(playerRatingPerf);
			}

			// Stored only when at least one player matched; the history keeps the newest 50 by
			// insertion order, so 52 entries lose the first 2.
			if (mp.MatchPerfEntries.Any())
			{
				prmh.MatchPerformances.Add(mp);
				if (prmh.MatchPerformances.Count > 50)
				{
					prmh.MatchPerformances.RemoveRange(0, prmh.MatchPerformances.Count - 50);
				}

				Pref.PlayerMatchRatingHistory = prmh;
			}
		}

		/// <summary>
		/// Both copy methods take the chat lock, force the lazy load and return a new list, so
		/// callers can iterate after the lock is released while saves continue.
		/// </summary>
		public async Task<List<PubChatEntryVm>> GetPubChatEntriesCopyAsync(Func<PubChatEntryVm, bool> filter = null)
		{
			using (await _pubChatEntryAsyncLock.LockAsync())
			{
				return filter == null ? new List<PubChatEntryVm>(GetPubChatEntriesNoLock()) : new List<PubChatEntryVm>(GetPubChatEntriesNoLock().Where(filter));
			}
		}

		public async Task<List<T>> GetTransformedPubChatEntriesCopyAsync<T>(Func<PubChatEntryVm, T> transformationFunc)
		{
			using (await _pubChatEntryAsyncLock.LockAsync())
			{
				return new List<T>(GetPubChatEntriesNoLock().Select(transformationFunc));
			}
		}

		/// <summary>
		/// Must be called with _pubChatEntryAsyncLock held; the first call parses
		/// Pref.ReceivedPubChatEntriesJson, and an unreadable value starts an empty list.
		/// </summary>
		private List<PubChatEntryVm> GetPubChatEntriesNoLock()
		{
			_pubChatEntries ??= JsonTools.TryFromJson(Pref.ReceivedPubChatEntriesJson, out List<PubChatEntryVm> entries) ? entries : new List<PubChatEntryVm>();

			return _pubChatEntries ?? new List<PubChatEntryVm>();
		}

		/// <summary>
		/// Entries with a known EntryId are ignored; the new entry is appended to the cached list
		/// itself, then the list is scanned for any timestamp lower than its predecessor.
		/// </summary>
		public async Task SavePubChatEntryAsync(PubChatEntryVm entry)
		{
			using (await _pubChatEntryAsyncLock.LockAsync())
			{
				var entries = GetPubChatEntriesNoLock();
				if (entries.Any(existingEntry => existingEntry.EntryId == entry.EntryId))
				{
					return;
				}
				entries.Add(entry);
				// Even though the server should send in order, just checking because this is very important.
				var isOutOfOrder = false;
				for (var i = 1; i < entries.Count; i++)
				{
					if (entries[i].TimestampUtcTicks < entries[i - 1].TimestampUtcTicks)
					{
						isOutOfOrder = true;
						break;
					}
				}
				// Sorts and trims when order is broken or there are over 300 entries, keeping the
				// newest 250 by TimestampUtcTicks; 301 entries persist as the newest 250. The
				// trimmed list goes only to Pref.ReceivedPubChatEntriesJson, and the cached list
				// is not reassigned here.
				if (isOutOfOrder || entries.Count > MaxNumChatEntriesToStore)
				{
					entries = entries.OrderBy(c => c.TimestampUtcTicks).TakeLast(MinNumChatEntriesToStore).ToList();
				}
				// The stored JSON is left unchanged if serialization fails.
				if (JsonTools.TryToJson(entries, out var json))
				{
					Pref.ReceivedPubChatEntriesJson = json;
				}
			}
		}

		/// <summary>
		/// Works on a copy, so an unknown id changes nothing; on a hit the remaining entries are
		/// sorted by timestamp, become the new cache, and are persisted when the list is non-empty
		/// and serializes.
		/// </summary>
		public async Task DeletePubChatEntryAsync(Guid entryId)
		{
			using (await _pubChatEntryAsyncLock.LockAsync())
			{
				var entries = new List<PubChatEntryVm>(GetPubChatEntriesNoLock());
				var entryIndex = entries.FindIndex(existingEntry => existingEntry.EntryId == entryId);
				if (entryIndex > -1)
				{
					entries.RemoveAt(entryIndex);
					_pubChatEntries = entries.OrderBy(c => c.TimestampUtcTicks).ToList();
					if (_pubChatEntries != null && _pubChatEntries.Any() && JsonTools.TryToJson(_pubChatEntries, out var json))
					{
						Pref.ReceivedPubChatEntriesJson = json;
					}
				}
			}
		}

		/// <summary>
		/// Resets the cache and the stored JSON together under the same lock.
		/// </summary>
		public async Task DeleteAllPubChatEntriesAsync()
		{
			using (await _pubChatEntryAsyncLock.LockAsync())
			{
				_pubChatEntries = new List<PubChatEntryVm>();
				Pref.ReceivedPubChatEntriesJson = string.Empty;
			}
		}

		/// <summary>
		/// Deduplicates by MatchId and puts the new replay first. It then drops replays without a
		/// result or without match events, and while more than 30 remain it removes the one with
		/// the smallest PlayedTimeUtcTicks, one at a time. The result, sorted newest first, becomes
		/// the cache and is written to Pref.ReplaysJson.
		/// </summary>
		public async Task SaveReplayAsync(MatchResultVm matchResult)
		{
			using (await _lockReplays.LockAsync())
			{
				var thisReplay = new MatchReplay(matchResult);
				var replays = new List<MatchReplay>(GetReplaysNoLock());
				if (replays.Any(existingReplay => existingReplay.MatchId == thisReplay.MatchId))
				{
					return;
				}
				replays.Insert(0, thisReplay);
				// This filter can also remove the replay just inserted if its match has no events.
				replays.RemoveAll(r => r.MatchResultVm == null || !r.MatchResultVm.MatchEvents.Any());
				while (replays.Count > 30)
				{
					var oldestReplayDateTimeUtcTicks = replays.Min(r2 => r2.MatchResultVm.PlayedTimeUtcTicks);
					var indexToRemove = replays.FindIndex(r => r.MatchResultVm.PlayedTimeUtcTicks == oldestReplayDateTimeUtcTicks);
					replays.RemoveAt(indexToRemove);
				}

				_replays = replays.OrderByDescending(c => c.MatchResultVm.PlayedTimeUtcTicks).ToList();
				if (_replays != null && _replays.Any() && JsonTools.TryToJson(_replays, out var json))
				{
					Pref.ReplaysJson = json;
				}
			}
		}

		public async Task<List<MatchReplay>> GetReplaysCopyAsync()
		{
			using (await _lockReplays.LockAsync())
			{
				return new List<MatchReplay>(GetReplaysNoLock());
			}
		}

		private List<MatchReplay> GetReplaysNoLock()
		{
			// Must run with _lockReplays held; the first use parses Pref.ReplaysJson and keeps
			// only replays with a result and a valid MatchId, which the sorting code in
			// SaveReplayAsync relies on when it reads MatchResultVm.
			_replays ??= JsonTools.TryFromJson(Pref.ReplaysJson, out List<MatchReplay> replays) && replays.HasItems() ? replays.Where(r => r.MatchResultVm != null && r.MatchId.IsValid()).ToList() : new List<MatchReplay>();
			return _replays ?? new List<MatchReplay>();
		}

		/// <summary>
		/// Writes the current tick count under its own key and reads it back; true only when the
		/// round trip matches, and the key stays set afterwards.
		/// </summary>
		public bool TestStorage()
		{
			var random = DateTime.Now.Ticks.ToString();
			Preferences.Set("sl_storagetest", random);
			return Preferences.Get("sl_storagetest", null) == random;
		}

		/// <summary>
		/// Returns false without touching storage when the match fails to serialize.
		/// </summary>
		public bool SaveLastMatchToDevice(MatchResultVm match)
		{
			if (!JsonTools.TryToJson(match, out var json))
			{
				return false;
			}

			Preferences.Set(PrefKeyLastMatch, json);
			return true;
		}

		/// <summary>
		/// Leaves LastMatch as it was when nothing is stored or parsing fails.
		/// </summary>
		public void LoadLastMatchFromDevice()
		{
			var match = Preferences.Get(PrefKeyLastMatch, null);
			if (JsonTools.TryFromJson(match, out MatchResultVm matchResultVm) && matchResultVm != null)
			{
				LastMatch = matchResultVm;
			}
		}

		public void DeleteLastMatchFromDevice()
		{
			Preferences.Set(PrefKeyLastMatch, null);
		}

		/// <summary>
		/// Clears the whole default Preferences store, not only the keys used in this class.
		/// </summary>
		public void DeleteSavedData()
		{
			Preferences.Clear();
		}

		/// <summary>
		/// Uses AtLeast to set DelayWorkUntil to no earlier than 1 s from now; DelayWorkExtended
		/// does the same with 1.5 s.
		/// </summary>
		public void DelayWork()
		{
			DelayWorkUntil = DelayWorkUntil.AtLeast(DateTime.Now.AddSeconds(NumSecToDelayWorkAfterNavigate));
		}

		public void DelayWorkExtended()
		{
			DelayWorkUntil = DelayWorkUntil.AtLeast(DateTime.Now.AddSeconds(NumSecToDelayWorkAfterNavigate + 0.5));
		}

		/// <summary>
		/// Polls the async criterion itself for up to maxWaitTimeSec (12 s by default), stopping
		/// early on success or a new launch id. It then hands the final bool to the synchronous
		/// overload with a zero timeout, so that overload only logs and checks the launch id, and
		/// its elapsed time excludes this loop.
		/// </summary>
		public async Task<bool> WaitFor(Func<Task<bool>> criteriaTask, string description, int delayBetweenTriesMs = 100, int maxWaitTimeSec = 12, bool allowPublicLogging = true)
		{
			var criteria = await criteriaTask();
			var waitUntilUtc = DateTime.UtcNow.AddSeconds(maxWaitTimeSec);
			while (!criteria && DateTime.UtcNow < waitUntilUtc && Pref.LatestLaunchId == StartedForLaunchId)
			{
				await Task.Delay(delayBetweenTriesMs);
				criteria = await criteriaTask();
			}

			return await WaitFor(() => criteria, description, delayBetweenTriesMs, 0, allowPublicLogging);
		}

		/// <summary>
		/// Returns true at once without logging when the condition already holds; otherwise it
		/// polls every delayBetweenTriesMs until success, the timeout or a launch id change.
		/// </summary>
		public async Task<bool> WaitFor(Func<bool> condition, string description, int delayBetweenTriesMs = 100, int maxWaitTimeSec = 20, bool allowPublicLogging = true)
		{
			if (condition())
			{
				return true;
			}

			await TryAsync(async () =>
			{
				await Api.LogDebug($"WaitFor | {description}");
			});

			var stopwatch = Stopwatch.StartNew();
			var waitUntilUtc = DateTime.UtcNow.AddSeconds(maxWaitTimeSec);
			while (DateTime.UtcNow < waitUntilUtc && Pref.LatestLaunchId == StartedForLaunchId && !condition())
			{
				await Task.Delay(delayBetweenTriesMs);
			}

			// A launch id change returns false even if the condition holds by now.
			if (Pref.LatestLaunchId != StartedForLaunchId)
			{
				await App.Api.LogDebug($"WaitFor | Cancelled because new launch id");
				return false;
			}

			// Evaluated once more after the loop, so a timeout that coincides with success still
			// reports true.
			var isCriteriaMet = condition();

			await TryAsync(async () =>
			{
				var elapsed = stopwatch.GetElapsedAndDispose();
				var logMessage = isCriteriaMet
					? $"WaitFor | {elapsed} ms wait for {description}. Succeeded."
					: $"WaitFor | GAVE UP after {elapsed} ms | {description}";
				await App.Api.LogDebug(logMessage);
				// Waits over 2 s can raise a warning through ConsiderPublicMgrPostingWarning,
				// which rate-limits itself; the logging sits inside TryAsync so a failure there
				// cannot change the result.
				if (elapsed > 2000 && allowPublicLogging)
				{
					ConsiderPublicMgrPostingWarning(logMessage);
				}
			});

			return isCriteriaMet;
		}

		/// <summary>
		/// The value from GetElapsedAndDispose is what LogExec prints as milliseconds.
		/// </summary>
		public long TimeIt(Action action)
		{
			var watch = Stopwatch.StartNew();

			action();

			return watch.GetElapsedAndDispose();
		}

		public async Task<long> TimeItAsync(Func<Task> task)
		{
			var watch = Stopwatch.StartNew();

			await task();

			return watch.GetElapsedAndDispose();
		}

		/// <summary>
		/// The action always runs, but a log line is written only when Api is set and the delegate
		/// has a Target, so delegates to static methods are not logged; PadLeft pads the time to 3
		/// characters with non-breaking spaces, so "7" gets two in front.
		/// </summary>
		public async Task LogExec(Action action)
		{
			var timeWorking = TimeIt(action);
			if (Api != null)
			{
				if (action?.Target != null)
				{
					await Api.LogDebug(
						$"Evt {_shortInstanceName} | {timeWorking.ToString().PadLeft(3, '\u00A0')} ms | {GetFriendlyTargetName(action.Target)} {action.Method.Name} | action");
				}
			}
		}

		public async Task LogExec(Func<Task> task)
		{
			var timeWorking = await TimeItAsync(task);
			if (Api != null)
			{
				if (task?.Target != null)
				{
					await Api.LogDebug(
						$"Evt {_shortInstanceName} | {timeWorking.ToString().PadLeft(3, '\u00A0')} ms | {GetFriendlyTargetName(task.Target)} {task.Method.Name} | func");
				}
			}
		}

		/// <summary>
		/// Returns at once when the start value is already almost fully opaque.
		/// </summary>
		public async Task FadeInOpacityAsync(double startOpacity, Action<double> onOpacityChanged, double durationSec)
		{
			if (startOpacity > 0.999)
			{
				return;
			}

			onOpacityChanged(startOpacity);

			const int numStepsPerSec = 40;
			// 40 steps per second means 25 ms per step.
			const int msUsedPerStep = (int) (1_000 / (double) numStepsPerSec);

			var opacityToFill = 1 - startOpacity;
			var numStepsExpected = (durationSec * 1000) / msUsedPerStep;
			// For example start 0.2 over 1 s fills 0.8 in 40 steps of 0.02; a duration of 0 makes
			// the step infinite, so only the start value is set before the final 1.
			var stepSize = opacityToFill / numStepsExpected;

			for (var opac = startOpacity; opac < 1; opac += stepSize)
			{
				onOpacityChanged(opac);
				await Task.Delay(msUsedPerStep);
			}

			// Set explicitly because the floating-point loop can end just short of 1.
			onOpacityChanged(1);
		}

		/// <summary>
		/// Keeps the text after the last dot of the target's ToString, so "Sidelines.App.Page.Foo"
		/// becomes "Foo"; null or empty gives an empty string.
		/// </summary>
		private string GetFriendlyTargetName(object target)
		{
			var targetText = target?.ToString() ?? string.Empty;
			return targetText.Length >= 1 ? targetText.Split(".").LastOrDefault() : targetText;
		}

		/// <summary>
		/// Swallows any exception and reports success as a bool; Try below does the same for
		/// synchronous actions.
		/// </summary>
		public async Task<bool> TryAsync(Func<Task> task)
		{
			try
			{
				await task();
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool Try(Action action)
		{
			try
			{
				action();
				return true;
			}
			catch
			{
				return false;
			}
		}

		public void ClearNotification()
		{
			CurrentPage?.ClearNotification();
		}

		public void NotifyDebug(string text, double durationInSeconds = 1.5)
		{
			CurrentPage?.NotifyDebug(text, durationInSeconds);
		}

		/// <summary>
		/// With no current page this falls back to Notify's toast, which is shown without the green
		/// or red border options.
		/// </summary>
		public void NotifySuccess(string text, double durationInSeconds = 1.5, bool includeDismissLink = true)
		{
			if (CurrentPage != null)
			{
				CurrentPage.NotifySuccess(text, durationInSeconds, includeDismissLink);
			}
			else
			{
				Notify(text, durationInSeconds, includeDismissLink);
			}
		}

		/// <summary>
		/// With no CurrentPage, a toast is shown on the main thread and held for the duration (1.5
		/// s gives a 1500 ms delay) before it is disposed; toast failures are ignored.
		/// </summary>
		public async void Notify(string text, double durationInSeconds = 1.5, bool includeDismissLink = true, bool useGreenBorders = false, bool useRedBorders = false)
		{
			if (CurrentPage != null)
			{
				CurrentPage.Notify(text, durationInSeconds, includeDismissLink, false, useGreenBorders, useRedBorders);
			}
			else
			{
				await MainThread.InvokeOnMainThreadAsync(async () =>
				{
					IDisposable toast = null;
					try
					{
						toast = UserDialogs.Instance.Toast(new ToastConfig(text)
						{
							MessageTextColor = ColorOrange,
							BackgroundColor = ColorLessTransparentBlack,
							Duration = TimeSpan.FromSeconds(durationInSeconds)
						});
						// Math.Min keeps the millisecond value within int range before
						// Convert.ToInt32.
						await Task.Delay(Convert.ToInt32(Math.Min(int.MaxValue, durationInSeconds * 1000)));
					}
					catch
					{
						// ignored
					}
					finally
					{
						toast?.Dispose();
					}
				});
			}
		}

		/// <summary>
		/// Polls HasPopupsAsync every 100 ms with no time limit.
		/// </summary>
		public async Task WaitUntilAllPopupsClosed()
		{
			while (await HasPopupsAsync())
			{
				await Task.Delay(VibrationTimeRequestReceived);
			}
		}

		/// <summary>
		/// Pushes the popup on the main thread and ignores failures, then uses
		/// DontClosePopupsBefore to keep it open at least 0.4 s from now; when both progress bars
		/// are given, they show the remaining sticky time.
		/// </summary>
		public async Task ShowPopup(StackLayout stack, ElroFenProgress progressLeft, ElroFenProgress progressRight)
		{
			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				try
				{
					var magicPopup = new ElroFenPopupPage(stack, true);
					await PopupNavigation.Instance.PushAsync(magicPopup, true);
				}
				catch
				{
					// ignored
				}
			});

			DontClosePopupsBefore = DontClosePopupsBefore.AtLeast(DateTime.Now.AddSeconds(0.4));

			var stickyTime = DontClosePopupsBefore - DateTime.Now;
			// The rate is 100 divided by the sticky seconds left, so 0.4 s gives 250.
			var pctPerSec = 100 / stickyTime.TotalSeconds;

			if (progressLeft != null && progressRight != null && pctPerSec > 0)
			{
				KeepPopupStickyTimeProgressUpdated(progressLeft, progressRight, pctPerSec);
			}
		}

		/// <summary>
		/// Runs on the main thread via Uif and redraws every 10 ms. Each bar shows (100 + seconds
		/// left × rate) / 2, falling from 100 to 50 over the sticky time; at rate 250 with 0.2 s
		/// left it shows 75. Both bars are hidden once the time is up.
		/// </summary>
		private void KeepPopupStickyTimeProgressUpdated(ElroFenProgress progressLeft, ElroFenProgress progressRight, double progressPctPerSec)
		{
			Uif(async () =>
			{
				while (true)
				{
					var stickyTime = DontClosePopupsBefore - DateTime.Now;
					if (stickyTime.TotalSeconds <= 0)
					{
						break;
					}
					var extraProgress = stickyTime.TotalSeconds * progressPctPerSec;
					var remainingProgress = (100 + extraProgress) / 2;
					progressLeft.SetProgress(remainingProgress);
					progressRight.SetProgress(remainingProgress);
					await Task.Delay(10);
				}

				progressLeft.Invisible();
				progressRight.Invisible();
			});
		}

		/// <summary>
		/// Unless forceClose is set, waits in 100 ms steps for DontClosePopupsBefore to pass. It
		/// then clears that deadline on the main thread and pops every popup without animation.
		/// Returns true once that block has run, even if the pop itself failed, and false when
		/// there were no popups.
		/// </summary>
		public async Task<bool> CloseAllPopupsAsync(bool forceClose = false)
		{
			if (await HasPopupsAsync())
			{
				try
				{
					while (!forceClose && DateTime.Now < DontClosePopupsBefore)
					{
						await Task.Delay(VibrationTimeRequestReceived);
					}
					await MainThread.InvokeOnMainThreadAsync(async () =>
					{
						DontClosePopupsBefore = DateTime.MinValue;
						if (PopupNavigation.Instance.PopupStack.Any())
						{
							try
							{
								await PopupNavigation.Instance.PopAllAsync(false);
							}
							catch
							{
								// ignored
							}
							await Task.Delay(VibrationTimeRequestReceived);
						}
					});
					return true;
				}
				catch
				{
					// ignored
				}
			}
			return false;
		}

		public async Task KeepLastNPopupsUseAfterAllNewPopupsAsync(int numLastPopupsToKeep)
		{
			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				if (await HasPopupsAsync())
				{
					// Removes the first entry of PopupStack until at most numLastPopupsToKeep
					// remain.
					while (PopupNavigation.Instance.PopupStack.Count > numLastPopupsToKeep)
					{
						var popup = PopupNavigation.Instance.PopupStack.FirstOrDefault();
						if (popup == null)
						{
							break;
						}
						try
						{
							await PopupNavigation.Instance.RemovePageAsync(popup, false);
						}
						catch
						{
							// A failed removal would leave the count unchanged, so breaking out
							// stops the loop from spinning.
							break;
						}
					}
				}
			});
		}

		/// <summary>
		/// closeAll delegates to CloseAllPopupsAsync; otherwise this does not wait out
		/// DontClosePopupsBefore and returns false at once while that window is open.
		/// </summary>
		public async Task<bool> CloseLastPopupAsync(bool forceClose = false, bool closeAll = false)
		{
			if (closeAll) return await CloseAllPopupsAsync(forceClose);
			if (await HasPopupsAsync())
			{
				if (forceClose || DateTime.Now > DontClosePopupsBefore)
				{
					try
					{
						await MainThread.InvokeOnMainThreadAsync(async () =>
						{
							await PopupNavigation.Instance.PopAsync();
						});
						return true;
					}
					catch
					{
						// ignored
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the popup stack on the main thread, so it can be called from any thread.
		/// </summary>
		public async Task<bool> HasPopupsAsync()
		{
			return await MainThread.InvokeOnMainThreadAsync(() => PopupNavigation.Instance.PopupStack.Any());
		}

		/// <summary>
		/// The returned task is dropped, so callers neither wait for the action nor observe its
		/// exceptions.
		/// </summary>
		public void Uif(Action action)
		{
			MainThread.InvokeOnMainThreadAsync(action);
		}

		/// <summary>
		/// Never returns fewer than baseNumItems: base 10 with Pref.Hsm 0.8 gives 8 from
		/// AdaptVertiCountToScreen but 10 here.
		/// </summary>
		public int AdaptVertiCountToScreenOnlyUpwards(int baseNumItems)
		{
			var adaptedCount = AdaptVertiCountToScreen(baseNumItems);
			return Math.Max(adaptedCount, baseNumItems);
		}

		public int AdaptVertiCountToScreen(int baseNumItems)
		{
			return (baseNumItems * Pref.Hsm).ToInt();
		}

		public int AdaptHorizCountToScreen(int baseNumItems)
		{
			return (baseNumItems * Pref.Wsm).ToInt();
		}

		/// <summary>
		/// Worked out from Pref.Wsm or Pref.Hsm on the first read (threshold 1.25) and cached, so
		/// later changes to those values are not seen.
		/// </summary>
		public bool IsWideScreen => _isWideScreen ?? (bool)(_isWideScreen = Pref.Wsm > 1.25);
		public bool IsTallScreen => _isTallScreen ?? (bool)(_isTallScreen = Pref.Hsm > 1.25);

		/// <summary>
		/// First pulls the latest tournament match from the server into the replay store. It then
		/// offers the newest tournament replay only if it was played after
		/// Pref.PlayedTimeUtcTicksOfLastTournamentMatchOfferedToDisplay, which is not updated here.
		/// </summary>
		public async Task<MatchReplay> TryGetTournamentReplayToOfferToWatch()
		{
			await CheckForNewTournamentReplaysAsync();

			var replay = (await GetReplaysCopyAsync()).OrderByDescending(r => r.MatchResultVm?.PlayedTimeUtcTicks).FirstOrDefault(r => r.MatchResultVm?.IsTournamentMatch ?? false);

			if (replay?.MatchResultVm != null && replay.MatchResultVm.PlayedTimeUtcTicks > Pref.PlayedTimeUtcTicksOfLastTournamentMatchOfferedToDisplay)
			{
				return replay;
			}
			return null;
		}

		private async Task CheckForNewTournamentReplaysAsync()
		{
			var replays = await GetReplaysCopyAsync();
			var matchZvm = await Api.GetLastTournamentMatchZippedJson();
			MatchResultVm lastTournamentMatch = FromZippedJson<MatchResultVm>(matchZvm);

			// Saved only when it decoded, has match events and its MatchId is not stored yet; the
			// historic match list is then told it changed.
			if (lastTournamentMatch?.MatchEvents != null && lastTournamentMatch.MatchEvents.HasItems() && !replays.Any(r => r.MatchId == lastTournamentMatch.MatchId))
			{
				await SaveReplayAsync(lastTournamentMatch);
				App.Data.NotifyHistoricMatchListChanged();
			}
		}

		/// <summary>
		/// Fetches the last final through _cache under a fixed key with 600 passed to
		/// GetOrAddAsync, and returns false when it does not decode. Otherwise it resets
		/// Pref.LastMatchEvtIdxSeen, force-closes popups and shows the final as a replay, then
		/// waits 2 s before returning true.
		/// </summary>
		public async Task<bool> TryWatchLastTournamentFinal()
		{
			const string KeyTournamentFinalZippedPlayerListJson = "TournamentFinalZippedJsonVm";
			var zippedJsonVm = await _cache.GetOrAddAsync(KeyTournamentFinalZippedPlayerListJson, () => Api.GetLastTournamentFinalZippedJson(), 600);
			var final = FromZippedJson<MatchResultVm>(zippedJsonVm);
			if (final == null)
			{
				return false;
			}

			Pref.LastMatchEvtIdxSeen = 0;

			var allowUpdateTournamentRevealData = false;

			await CloseAllPopupsAsync(true);
			await ShowMatchAsync(final, true, allowUpdateTournamentRevealData);

			await Task.Delay(2000);

			return true;
		}

		/// <summary>
		/// Creates MatchTabMatch on the main thread. On any failure it logs, then clears LastMatch,
		/// the seen event index and the stored last match, so LoadLastMatchFromDevice cannot bring
		/// the failing match back. Finally it shows an error popup without progress bars.
		/// </summary>
		public async Task ShowMatchAsync(MatchResultVm match, bool isReplay, bool allowUpdateTournamentRevealData, bool isSpectatePubMatch = false)
		{
			try
			{
				var page = await MainThread.InvokeOnMainThreadAsync(() => new MatchTabMatch());
				await page.ShowMatchProtected(match, isReplay, allowUpdateTournamentRevealData, isSpectatePubMatch);
			}
			catch (Exception ex)
			{
				LogException(ex, $"Play match. Replay: {isReplay}, allow tourn upd data: {allowUpdateTournamentRevealData}, is spectate: {isSpectatePubMatch}");
				Toolkit.LastMatch = null;
				Pref.LastMatchEvtIdxSeen = 0;
				Toolkit.DeleteLastMatchFromDevice();
				await Toolkit.ShowPopup(new StackLayout
				{
					Children =
					{
						new Label
						{
							Text = "A match display error occured." + Environment.NewLine + "The app may need to be killed." + Environment.NewLine + Environment.NewLine + ex.Message,
							HorizontalTextAlignment = TextAlignment.Center
						}
					}
				}, null, null);
			}
		}

		/// <summary>
		/// Sent to App Center Analytics with a time prefix and also recorded in the Tele trail.
		/// </summary>
		public void TrackEvent(string text)
		{
			var now = DateTime.Now;
			Analytics.TrackEvent($"{now:HH:mm:ss} {now.Millisecond} | {text}");
			Tele(text);
		}

		private readonly object _teleLock = new object();
		private readonly List<string> _teleEntries = new List<string>(32);
		/// <summary>
		/// Newest entries go first and the list is capped at 30; the same lock guards
		/// GetTelemetryAsAttachment.
		/// </summary>
		public void Tele(string telemetry)
		{
			lock (_teleLock)
			{
				var now = DateTime.Now;
				_teleEntries.Insert(0, $"{now:HH:mm:ss} {now.Millisecond} | {telemetry}");
				while (_teleEntries.Count > 30)
				{
					_teleEntries.RemoveAt(30);
				}
			}
		}

		public void LogInfoTextWithTimestamp(string info)
		{
			var now = DateTime.Now;
			LogInfoText($"{now:HH:mm:ss} {now.Millisecond} | {info}");
		}

		/// <summary>
		/// Caller attributes fill in member, file and line; LogErrorText and LogException take
		/// filePath before caller, so positional arguments must follow each signature's own order.
		/// </summary>
		public void LogInfoText(string info, [CallerMemberName] string caller = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0)
		{
			LogText(LogLevel.Information, info, filePath, caller, lineNumber);
		}

		public void LogWarningText(string warning, [CallerMemberName] string caller = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0)
		{
			LogText(LogLevel.Warning, warning, filePath, caller, lineNumber);
		}

		public void LogErrorText(string error, [CallerFilePath] string filePath = null, [CallerMemberName] string caller = null, [CallerLineNumber] int lineNumber = 0)
		{
			LogText(LogLevel.Error, error, filePath, caller, lineNumber);
		}

		/// <summary>
		/// Sends a handled error report with the GetLogInfoDict properties and attachments for
		/// additionalInfo, the current stack trace and the telemetry trail.
		/// </summary>
		public void LogException(Exception ex, string additionalInfo = null, [CallerFilePath] string filePath = null, [CallerMemberName] string caller = null, [CallerLineNumber] int lineNumber = 0)
		{
			Crashes.TrackError(ex, GetLogInfoDict(filePath, caller, lineNumber), GetAsAttachment("AdditionalInfo", additionalInfo), GetStackTraceAsAttachment(), GetTelemetryAsAttachment());
		}

		/// <summary>
		/// Information and Warning get their own exception types so the reports can be told apart;
		/// other levels use a plain Exception, with a message such as "Warning | slow".
		/// </summary>
		private void LogText(LogLevel level, string text, string filePath, string caller, int lineNumber)
		{
			Exception exTrackError;
			switch (level)
			{
				case LogLevel.Information:
					exTrackError = new InformationEx($"{level} | {text}");
					break;
				case LogLevel.Warning:
					exTrackError = new WarningEx($"{level} | {text}");
					break;
				default:
					exTrackError = new Exception($"{level} | {text}");
					break;
			}
			Crashes.TrackError(exTrackError, GetLogInfoDict(filePath, caller, lineNumber), GetStackTraceAsAttachment(), GetTelemetryAsAttachment());
		}

		/// <summary>
		/// An exception while adding properties adds a Misc entry with its message and returns what
		/// was gathered up to then.
		/// </summary>
		public Dictionary<string, string> GetLogInfoDict(string filePath, string caller, int lineNumber)
		{
			var now = DateTime.Now;
			var properties = new Dictionary<string, string>();
			try
			{
				properties.Add("Environment", GetEnvironmentName());
				properties.Add("Version", $"{VersionName} ({VersionNumber})");
				properties.Add("Time", $"{now:HH:mm:ss} {now.Millisecond}");
				if (filePath != null)
				{
					// Strips a fixed directory prefix to shorten the reported path.
					properties.Add("File", filePath.ReplaceSafe("D:\\Dev\\Sidelines\\Sidelines.App\\", string.Empty));
				}
				if (caller != null)
				{
					properties.Add("Caller", caller);
				}
				if (lineNumber != 0)
				{
					properties.Add("Line number", lineNumber.ToString());
				}
			}
			catch (Exception ex)
			{
				properties.Add("Misc", "Unable to properly add all info due to " + ex.Message);
			}
			return properties;
		}

		private ErrorAttachmentLog GetAsAttachment(string title, string text)
		{
			return ErrorAttachmentLog.AttachmentWithText(text.DefaultTo("No text"), title.DefaultTo("No title"));
		}

		private ErrorAttachmentLog GetStackTraceAsAttachment()
		{
			return GetAsAttachment("StackTrace", Environment.StackTrace);
		}

		/// <summary>
		/// Prefixes the entries with a generation time; returns null if building the text throws.
		/// </summary>
		public ErrorAttachmentLog GetTelemetryAsAttachment()
		{
			lock (_teleLock)
			{
				var now = DateTime.Now;
				var description = $"{now:HH:mm:ss} {now.Millisecond} | This report was generated{Environment.NewLine}";
				try
				{
					return _teleEntries.HasItems() ? ErrorAttachmentLog.AttachmentWithText(description + _teleEntries.Aggregate((x, y) => x + Environment.NewLine + y), "Telemetry") : ErrorAttachmentLog.AttachmentWithText("No data", "Telemetry");
				}
				catch
				{
					return null;
				}
			}
		}

		private string GetEnvironmentName()
		{
			return "Prod";
		}

		/// <summary>
		/// Expects base64 of a 4-byte length in BitConverter's native byte order followed by GZip
		/// data; null or empty input returns an empty string.
		/// </summary>
		public static string Unzip(string compressedText)
		{
			if (string.IsNullOrEmpty(compressedText))
			{
				return string.Empty;
			}
			var gZipBuffer = Convert.FromBase64String(compressedText);
			using (var ms = new MemoryStream())
			{
				var dataLength = BitConverter.ToInt32(gZipBuffer, 0);
				// Copies the payload after the length prefix and rewinds, so GZipStream reads from
				// its start.
				ms.Write(gZipBuffer, 4, gZipBuffer.Length - 4);
				var buffer = new byte[dataLength];
				ms.Position = 0;
				using (var zipStream = new GZipStream(ms, CompressionMode.Decompress))
				{
					// A length prefix of 500 fills a 500-byte buffer, and ReadExactly throws if
					// the data ends sooner.
					zipStream.ReadExactly(buffer, 0, buffer.Length);
				}
				return Encoding.UTF8.GetString(buffer);
			}
		}

		/// <summary>
		/// Returns null unless the response has ResultCode.Success and non-empty ZippedJson that
		/// parses as T.
		/// </summary>
		public static T FromZippedJson<T>(ZippedJsonVm zippedJsonVm) where T : BasicResponseVm
		{
			var rawJson = zippedJsonVm != null && zippedJsonVm.ResultCode == ResultCode.Success && !string.IsNullOrEmpty(zippedJsonVm.ZippedJson) ? Unzip(zippedJsonVm.ZippedJson) : null;

			return rawJson != null && JsonTools.TryFromJson(rawJson, out T match) ? match : null;
		}

		/// <summary>
		/// Both favourite methods skip the Pref write when nothing changes and otherwise store a
		/// new set instance.
		/// </summary>
		public void FavoritePlayer(Guid playerId)
		{
			var favoritePlayerGuids = Pref.FavoritePlayerGuids ?? new HashSet<Guid>();
			if (favoritePlayerGuids.Contains(playerId))
			{
				return;
			}

			favoritePlayerGuids.Add(playerId);

			Pref.FavoritePlayerGuids = new HashSet<Guid>(favoritePlayerGuids);
		}

		public void UnFavoritePlayer(Guid playerId)
		{
			var favoritePlayerGuids = Pref.FavoritePlayerGuids ?? new HashSet<Guid>();
			if (!favoritePlayerGuids.Contains(playerId))
			{
				return;
			}

			favoritePlayerGuids.Remove(playerId);

			Pref.FavoritePlayerGuids = new HashSet<Guid>(favoritePlayerGuids);
		}

		private static DateTime _lastWarningPostTime;
		/// <summary>
		/// Allows at most one warning per 10 minutes, tracked by a static timestamp shared by all
		/// instances. Empty text, or a missing Pref or Api, returns without touching that
		/// timestamp. The warning text carries the app version and, when known, the manager name.
		/// </summary>
		private void ConsiderPublicMgrPostingWarning(string text)
		{
			if (text.IsEmpty() || Pref == null || Api == null || DateTime.Now.Subtract(_lastWarningPostTime).TotalMinutes < 10)
			{
				return;
			}
			_lastWarningPostTime = DateTime.Now;
			var manager = $"APP warning | v{VersionTracking.CurrentVersion}";
			if (ClubInfo?.ManagerName != null)
			{
				manager += $" | {ClubInfo.ManagerName}";
			}
			manager += $" | {text}";
			LogWarningText(manager);
		}

		public Task OpenMarketAsync()
		{
			var sidelinesOnGPlay = new Uri("market://details?id=com.example.sidelines");
			return Launcher.OpenAsync(sidelinesOnGPlay);
		}

		/// <summary>
		/// Rank 6 and any other unlisted value fall back to the bronze image.
		/// </summary>
		public string GetMetalRankImagePath(int metalRank)
		{
			switch (metalRank)
			{
				case 1:
					return "mr_bronze.png";
				case 2:
					return "mr_silver.png";
				case 3:
					return "mr_gold.png";
				case 4:
					return "mr_purple.png";
				case 5:
					return "mr_diamond_2.png";
				case 7:
					return "gazza4.png";
				case 8:
					return "mr_pink2.png";
				default:
					return "mr_bronze.png";
			}
		}
		/// <summary>
		/// Only ranks 1 to 3 have medals; any other rank returns null, so callers must handle a
		/// missing image.
		/// </summary>
		public string GetMedalImagePath(int rank)
		{
			switch (rank)
			{
				case 1:
					return "medal_gold_darker.png";
				case 2:
					return "medal_silver_darker.png";
				case 3:
					return "medal_bronze_darker.png";
				default:
					return null;
			}
		}
	}
}
