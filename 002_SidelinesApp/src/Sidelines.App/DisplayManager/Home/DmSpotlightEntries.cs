/*
 * Fills the spotlight rows from one of three manager lists: most goals scored per game, highest
 * merit score or biggest fan club increase. Show picks the list, colors its selector green and
 * colors the other two with the link color. UpdateEntries then fills rows from Data's spotlight,
 * up to NumEntriesToShow named entries. Rows refresh on each OnSpotlightChanged event, on Show,
 * and when the More/Less count changes.
 */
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
	/// <summary>
	/// Spotlight row: a manager row plus the manager's position in the division and the value the
	/// list is ranked by.
	/// </summary>
	public class DmSpotlightEntry : DmManagerEntry
	{
		private string _divisionPosText;
		public string DivisionPosText
		{
			get => _divisionPosText;
			set => SetProperty(ref _divisionPosText, value);
		}

		private string _valueText;
		public string ValueText
		{
			get => _valueText;
			set => SetProperty(ref _valueText, value);
		}
	}

	public class DmSpotlightEntries : ElroFenGridItemEntryMoreLessCollection<DmSpotlightEntry>
	{
		private readonly object _entriesLock = new object();

		/// <summary>
		/// The goals list applies until Show picks another, and its color starts green to match.
		/// </summary>
		private bool _showGoals = true;
		private bool _showMerits;
		private bool _showFanInc;
		private Color _colorGoals = Style.ColorGreen;
		private Color _colorMeritScore = Style.LinkColor;
		private Color _colorFanInc = Style.LinkColor;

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

		public DmSpotlightEntries()
		{
			Data.OnSpotlightChanged += DataOnOnEntriesChanged;
		}

		/// <summary>
		/// Removes this class's spotlight handler, then lets the base remove its own handler, and
		/// returns this object as the base does.
		/// </summary>
		public override IDisposable Cleanup()
		{
			Data.OnSpotlightChanged -= DataOnOnEntriesChanged;
			return base.Cleanup();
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

		protected override void UpdateEntries()
		{
			var spotlight = Data?.SpotlightExt?.SpotlightVm;
			// Without spotlight data the rows keep what they showed before.
			if (spotlight == null)
				return;

			// Merits take precedence over fan increase, and either takes precedence over goals.
			// With showMerits and showFanInc both true, the merit list is shown.
			List<SpotlightEntryVm> entries = _showMerits
				? spotlight.HighestMeritScore
				: _showFanInc
					? spotlight.BiggestFanClubIncrease
					: spotlight.MostGoalsScoredPerGame;

			// Null when there is no club info, and then no row gets the own-manager color.
			var myPublicManagerGuid = Data.ClubInfo?.MyPublicManagerGuid;

			// Keeps two fills from interleaving when Show, a spotlight event and a More/Less
			// change overlap.
			lock (_entriesLock)
			{
				// A missing list counts as empty, so every row ends with HasData false. Entries
				// without a manager name are skipped before the count is applied, so 10 rows means
				// the first 10 named entries.
				var entriesToShow = (entries ?? new List<SpotlightEntryVm>())
					.Where(e => e != null && e.ManagerName.IsNotEmpty())
					.Take(NumEntriesToShow)
					.ToList();

				FillItems(entriesToShow, (item, entry, _) =>
				{
					item.SetManager(entry, entry.ManagerName, entry.PublicManagerGuid, myPublicManagerGuid,
						entry.ShowPremium, entry.DivisionId, entry.TeamName, entry.ManagerMetalRank);
					item.DivisionPosText = entry.DivisionRank > 0 ? $"#{entry.DivisionRank}" : string.Empty;
					// The goals value keeps two decimals, so 1.5 shows as "1.50". The other lists
					// go through NiceNumber with 0 passed.
					item.ValueText = _showGoals ? entry.Value.ToString("N2") : entry.Value.NiceNumber(0);
				});
			}
		}
	}
}
