/*
 * Fills the weekly challenge high score rows from Data, up to NumEntriesToShow named entries, with
 * each manager, their best score and how long ago it was achieved. A fill runs on each
 * OnWeeklyChallengeChanged event and on More/Less changes.
 * UpdateHighScoreAchievedAtTimeSinceLocked refreshes only the time texts, using the ticks stored
 * on the rows. Both methods take the same async lock, so a time refresh never runs in the middle
 * of a fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nito.AsyncEx;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;

namespace Sidelines.App.DisplayManager.Home
{
	public class DmWeeklyChallengeScoreEntries : ElroFenGridItemEntryMoreLessCollection<DmWeeklyChallengeScoreEntry>
	{
		/// <summary>
		/// Both update methods await this lock, so waiting for it does not block the caller's
		/// thread.
		/// </summary>
		private readonly AsyncLock _asyncLock = new AsyncLock();

		public DmWeeklyChallengeScoreEntries()
		{
			Data.OnWeeklyChallengeChanged += DataOnOnEntriesChanged;
		}

		public override IDisposable Cleanup()
		{
			Data.OnWeeklyChallengeChanged -= DataOnOnEntriesChanged;
			return base.Cleanup();
		}

		/// <summary>
		/// Being async void, it does not let callers know when the fill ends; the fill first waits
		/// for any time refresh that is running.
		/// </summary>
		protected override async void UpdateEntries()
		{
			using (await _asyncLock.LockAsync())
			{
				var entries = Data?.WeeklyChallenge?.HighScore?.Entries;
				// Without high score data every row keeps what it showed before.
				if (entries == null)
					return;

				var myPublicManagerGuid = Data.ClubInfo?.MyPublicManagerGuid;

				// The filter works on a copy of Entries, so later changes to Data's list do not
				// affect this fill.
				var entriesToShow = new List<WeeklyChallengeScoreEntryVm>(entries)
					.Where(e => e != null && e.ManagerName.IsNotEmpty())
					.Take(NumEntriesToShow)
					.ToList();

				FillItems(entriesToShow, (item, entry, _) =>
				{
					item.SetManager(entry, entry.ManagerName, entry.PublicManagerGuid, myPublicManagerGuid,
						entry.ShowPremium, entry.DivisionId, entry.TeamName, entry.MetalRankId);
					item.ScoreText = entry.BestScoreOnHighScoreTable.ToString("N2");
					// The raw ticks are stored on the row so the time text can be rebuilt later
					// without the source entry.
					item.ScoreAchievedAtUtcTicks = entry.BestScoreAchievedAtUtcTicks;
					item.ScoreAchievedAtText = GetScoreAchievedAtText(entry.BestScoreAchievedAtUtcTicks);
				});
			}
		}

		public async void UpdateHighScoreAchievedAtTimeSinceLocked()
		{
			using (await _asyncLock.LockAsync())
			{
				// Only rows that hold data are refreshed; cleared rows keep their old text.
				foreach (var item in Items.Where(x => x.HasData))
				{
					item.ScoreAchievedAtText = GetScoreAchievedAtText(item.ScoreAchievedAtUtcTicks);
				}
			}
		}

		private string GetScoreAchievedAtText(long scoreAchievedAtUtcTicks)
		{
			// Ticks below 1 mean there is no score time and give an empty text. Otherwise the
			// server ticks are turned into local time and then into a time-since-or-to text.
			return scoreAchievedAtUtcTicks < 1
				? string.Empty
				: Toolkit.ServerUtcTicksToLocalTime(scoreAchievedAtUtcTicks).TimeSinceOrTo();
		}
	}
}
