/*
 * Base row for lists of managers. It holds the fields a manager row binds to and fills them all in
 * one call to SetManager. That call also stores the source view model as JSON through SetVm and
 * marks the row as holding data. Subclasses add the fields their own list needs.
 */
using System;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Xamarin.Forms;
using Style = Sidelines.App.Domain.Styling;

namespace Sidelines.App.DisplayManager.Home
{
	// A row of a list of managers (league table, spotlight, weekly challenge high score)
	public abstract class DmManagerEntry : ElroFenGridItemEntry
	{
		private bool _hasData;
		/// <summary>
		/// Overridden with change notification so that a bound row reacts when SetManager sets
		/// HasData or FillItems clears it.
		/// </summary>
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

		// Shows the manager of the row: own name in orange, other managers as links, the rest in white
		public void SetManager(object vm, string managerName, Guid publicManagerGuid, Guid? myPublicManagerGuid,
			bool showPremium, byte divisionId, string teamName, int metalRank)
		{
			SetVm(vm);
			HasData = true;
			ManagerName = managerName;
			// The own-manager test comes first and compares against a nullable guid, so with no
			// club info it never matches. After that, a guid that IsValid accepts gets the link
			// color.
			ManagerNameColor = publicManagerGuid == myPublicManagerGuid
				? Style.ColorOrange
				: publicManagerGuid.IsValid()
					? Style.LinkColor
					: Style.ColorWhite;
			// Premium managers get the text " gem", leading space included; all others get an
			// empty string.
			SpanPremiumText = showPremium ? " gem" : string.Empty;
			// A division id of 3 gives "D3"; a division id of 0 gives no text.
			DivisionText = divisionId > 0 ? $"D{divisionId}" : string.Empty;
			TeamName = teamName;
			// A metal rank of 0 or below hides the image through its opacity, but the image path
			// is still requested from the toolkit.
			MetalRankImgOpacity = metalRank > 0 ? 1 : 0;
			MetalRankImgSource = Toolkit.GetMetalRankImagePath(metalRank);
		}
	}
}
