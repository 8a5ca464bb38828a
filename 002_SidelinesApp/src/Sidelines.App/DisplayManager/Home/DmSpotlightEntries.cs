using System;
using System.Collections.Generic;
using System.Linq;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;
using Xamarin.Forms;
using Style = Sidelines.App.Domain.Styling;

namespace Sidelines.App.DisplayManager.Home
{
	public class DmSpotlightEntry : ElroFenGridItemEntry
	{
		private bool _hasData;
		public override bool HasData
		{
			get => _hasData;
			set => SetProperty(ref _hasData, value);
		}

		private string _managerName;
		public string ManagerName
		{
			get => _managerName;
			set => SetProperty(ref _managerName, value);
		}

		private Color _managerNameColor;
		public Color ManagerNameColor
		{
			get => _managerNameColor;
			set => SetProperty(ref _managerNameColor, value);
		}

		private string _spanPremiumText;
		public string SpanPremiumText
		{
			get => _spanPremiumText;
			set => SetProperty(ref _spanPremiumText, value);
		}

		private string _divisionText;
		public string DivisionText
		{
			get => _divisionText;
			set => SetProperty(ref _divisionText, value);
		}

		private string _divisionPosText;
		public string DivisionPosText
		{
			get => _divisionPosText;
			set => SetProperty(ref _divisionPosText, value);
		}

		private string _teamName;
		public string TeamName
		{
			get => _teamName;
			set => SetProperty(ref _teamName, value);
		}

		private string _metalRankImgSource;
		public string MetalRankImgSource
		{
			get => _metalRankImgSource;
			set => SetProperty(ref _metalRankImgSource, value);
		}

		private double _metalRankImgOpacity;
		public double MetalRankImgOpacity
		{
			get => _metalRankImgOpacity;
			set => SetProperty(ref _metalRankImgOpacity, value);
		}

		private string _valueText;
		public string ValueText
		{
			get => _valueText;
			set => SetProperty(ref _valueText, value);
		}
	}

	public class DmSpotlightEntries : ElroFenGridItemEntryCollection<DmSpotlightEntry>
	{
		private const int NumEntriesSmall = 10;
		private const int NumEntriesBig = 25;

		private readonly object _entriesLock = new object();

		private int _numEntriesToShow = NumEntriesSmall;
		private bool _canShowMore = true;
		private bool _canShowLess;
		private bool _showGoals = true;
		private bool _showMerits;
		private bool _showFanInc;
		private Color _colorGoals = Style.ColorGreen;
		private Color _colorMeritScore = Style.LinkColor;
		private Color _colorFanInc = Style.LinkColor;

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

		public Color ColorGoals
		{
			get => _colorGoals;
			set => SetProperty(ref _colorGoals, value, nameof(ColorGoals));
		}

		public Color ColorMeritScore
		{
			get => _colorMeritScore;
			set => SetProperty(ref _colorMeritScore, value, nameof(ColorMeritScore));
		}

		public Color ColorFanInc
		{
			get => _colorFanInc;
			set => SetProperty(ref _colorFanInc, value, nameof(ColorFanInc));
		}

		public DmSpotlightEntries() : base(NumEntriesBig)
		{
			Data.OnSpotlightChanged += DataOnOnSpotlightChanged;
			Data.OnSmallViewDesired += DataOnOnSmallViewDesired;
		}

		private void DataOnOnSpotlightChanged(object sender, EventArgs e)
		{
			UpdateEntries();
		}

		private void DataOnOnSmallViewDesired(object sender, EventArgs e)
		{
			SetSmallView();
		}

		public IDisposable Cleanup()
		{
			Data.OnSpotlightChanged -= DataOnOnSpotlightChanged;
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

		public void Show(bool showGoals = false, bool showMerits = false, bool showFanInc = false)
		{
			_showGoals = showGoals;
			_showMerits = showMerits;
			_showFanInc = showFanInc;

			ColorGoals = showGoals ? Style.ColorGreen : Style.LinkColor;
			ColorMeritScore = showMerits ? Style.ColorGreen : Style.LinkColor;
			ColorFanInc = showFanInc ? Style.ColorGreen : Style.LinkColor;

			UpdateEntries();
		}

		private void UpdateEntries()
		{
			var spotlight = Data?.SpotlightExt?.SpotlightVm;
			if (spotlight == null)
				return;

			List<SpotlightEntryVm> entries = _showMerits
				? spotlight.HighestMeritScore
				: _showFanInc
					? spotlight.BiggestFanClubIncrease
					: spotlight.MostGoalsScoredPerGame;

			var myPublicManagerGuid = Data.ClubInfo?.MyPublicManagerGuid;

			lock (_entriesLock)
			{
				var entriesToShow = (entries ?? new List<SpotlightEntryVm>())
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
					item.DivisionPosText = entry.DivisionRank > 0 ? $"#{entry.DivisionRank}" : string.Empty;
					item.TeamName = entry.TeamName;
					item.MetalRankImgOpacity = entry.ManagerMetalRank > 0 ? 1 : 0;
					item.MetalRankImgSource = Toolkit.GetMetalRankImagePath(entry.ManagerMetalRank);
					item.ValueText = _showGoals ? entry.Value.ToString("N2") : entry.Value.NiceNumber();
				}

				for (; i < Items.Count; i++)
				{
					Items[i].HasData = false;
				}
			}
		}
	}
}
