using System;
using System.Collections.Generic;
using System.Linq;
using Nito.AsyncEx;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;
using Style = Sidelines.App.Domain.Styling;

namespace Sidelines.App.DisplayManager.Home
{
	public class DmWeeklyChallengeScoreEntries : ElroFenGridItemEntryCollection<DmWeeklyChallengeScoreEntry>
	{
		private const int NumEntriesSmall = 10;
		private const int NumEntriesBig = 25;

		private readonly AsyncLock _asyncLock = new AsyncLock();

		private int _numEntriesToShow = NumEntriesSmall;
		private bool _canShowMore = true;
		private bool _canShowLess;

		public int NumEntriesToShow
		{
			get => _numEntriesToShow;
			set => SetProperty(ref _numEntriesToShow,
				value,
				nameof(NumEntriesToShow),
				() =>
				{
					CanShowMore = value < NumEntriesBig;
					CanShowLess = value > NumEntriesSmall;
					UpdateEntries();
				}
			);
		}

		public bool CanShowMore
		{
			get => _canShowMore;
			set => SetProperty(ref _canShowMore, value, nameof(CanShowMore));
		}

		public bool CanShowLess
		{
			get => _canShowLess;
			set => SetProperty(ref _canShowLess, value, nameof(CanShowLess));
		}

		public DmWeeklyChallengeScoreEntries() : base(NumEntriesBig)
		{
			Data.OnWeeklyChallengeChanged += DataOnOnWeeklyChallengeChanged;
			Data.OnSmallViewDesired += DataOnOnSmallViewDesired;
		}

		private void DataOnOnWeeklyChallengeChanged(object sender, EventArgs e)
		{
			UpdateEntries();
		}

		private void DataOnOnSmallViewDesired(object sender, EventArgs e)
		{
			SetSmallView();
		}

		public IDisposable Cleanup()
		{
			Data.OnWeeklyChallengeChanged -= DataOnOnWeeklyChallengeChanged;
			Data.OnSmallViewDesired -= DataOnOnSmallViewDesired;
			return this;
		}

		public void SetSmallView()
		{
			if (NumEntriesToShow == NumEntriesBig)
			{
				NumEntriesToShow = NumEntriesSmall;
			}
		}

		public void SetBigView()
		{
			if (NumEntriesToShow == NumEntriesSmall)
			{
				NumEntriesToShow = NumEntriesBig;
			}
		}

		private async void UpdateEntries()
		{
			using (await _asyncLock.LockAsync())
			{
				var entries = Data?.WeeklyChallenge?.HighScore?.Entries;
				if (entries == null)
					return;

				var myPublicManagerGuid = Data.ClubInfo?.MyPublicManagerGuid;

				var entriesToShow = new List<WeeklyChallengeScoreEntryVm>(entries)
					.Where(e => e != null && e.ManagerName.IsNotEmpty())
					.Take(NumEntriesToShow)
					.ToList();

				var i = 0;

				for (; i < Math.Min(Items.Count, entriesToShow.Count); i++)
				{
					var item = Items[i];
					var entry = entriesToShow[i];
					item.SetVm(entry);
					item.HasData = true;
					item.ManagerName = entry.ManagerName;
					item.ManagerNameColor = entry.PublicManagerGuid == myPublicManagerGuid
						? Style.ColorOrange
						: entry.PublicManagerGuid.IsValid()
							? Style.LinkColor
							: Style.ColorWhite;
					item.SpanPremiumText = entry.ShowPremium ? " gem" : string.Empty;
					item.DivisionText = entry.DivisionId > 0 ? $"D{entry.DivisionId}" : string.Empty;
					item.TeamName = entry.TeamName;
					item.MetalRankImgOpacity = entry.MetalRankId > 0 ? 1 : 0;
					item.MetalRankImgSource = Toolkit.GetMetalRankImagePath(entry.MetalRankId);
					item.ScoreText = entry.BestScoreOnHighScoreTable.ToString("N2");
					item.ScoreAchievedAtUtcTicks = entry.BestScoreAchievedAtUtcTicks;
					item.ScoreAchievedAtText = GetScoreAchievedAtText(entry.BestScoreAchievedAtUtcTicks);
				}

				for (; i < Items.Count; i++)
				{
					Items[i].HasData = false;
				}
			}
		}

		public async void UpdateHighScoreAchievedAtTimeSinceLocked()
		{
			using (await _asyncLock.LockAsync())
			{
				foreach (var item in Items.Where(x => x.HasData))
				{
					item.ScoreAchievedAtText = GetScoreAchievedAtText(item.ScoreAchievedAtUtcTicks);
				}
			}
		}

		private string GetScoreAchievedAtText(long scoreAchievedAtUtcTicks)
		{
			return scoreAchievedAtUtcTicks < 1
				? string.Empty
				: Toolkit.ServerUtcTicksToLocalTime(scoreAchievedAtUtcTicks).TimeSinceOrTo();
		}
	}
}
