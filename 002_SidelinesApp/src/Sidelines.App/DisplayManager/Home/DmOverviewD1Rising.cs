/*
 * Shows the Rising D1 goal target on the home overview. Each club-info change recomputes the
 * description, progress text, percentage, claim state and colors, and exposes them as bindable
 * properties. The constructor only subscribes to the event, so every property keeps its default
 * until the first club-info change fires. Cleanup removes that subscription.
 */
using System;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;

namespace Sidelines.App.DisplayManager.Home
{
	public class DmOverviewD1Rising : DmBase
	{
		public DmOverviewD1Rising()
		{
			Data.OnClubInfoChanged += DataOnOnClubInfoChanged;
		}

		private void DataOnOnClubInfoChanged(object sender, EventArgs e)
		{
			UpdateState();
		}

		public IDisposable Cleanup()
		{
			Data.OnClubInfoChanged -= DataOnOnClubInfoChanged;
			return this;
		}

		private void UpdateState()
		{
			// If no data, can't update. Wait for data changed event handler to be called
			if (ClubInfo == null) return;

			// A next cash reward of 0 or less hides the panel and returns early, so the other
			// properties keep their previous values.
			ShouldShow = ClubInfo.RisingD1NextCashReward > 0;
			if (!ShouldShow) return;

			TargetDescription = $"Score {ClubInfo.RisingD1Target} goals this season";
			TargetProgressText = $"{ClubInfo.RisingD1Scored} / {ClubInfo.RisingD1Target}";
			// For example, 7 of 20 gives 35, 0 scored gives 0, and 25 of 20 is capped at 100. A
			// target of 0 never reaches the division: 0 scored takes the first case and anything
			// higher takes the second.
			ProgressPercent = ClubInfo.RisingD1Scored < 1 ? 0 : ClubInfo.RisingD1Scored >= ClubInfo.RisingD1Target ? 100 : ((ClubInfo.RisingD1Scored*100.0) / ClubInfo.RisingD1Target);
			// This uses the same comparison as the 100% case. It also turns the claim button and
			// reward text to their highlight colors below.
			CanClaimReward = ClubInfo.RisingD1Scored >= ClubInfo.RisingD1Target;
			ClaimButtonTextColor = CanClaimReward ? Domain.Styling.LinkColor : Domain.Styling.ColorVeryLightGray;
			NextCashRewardText = ClubInfo.RisingD1NextCashReward.ShortNum();
			NextCashRewardTextColor = CanClaimReward ? Domain.Styling.ColorGreen : Domain.Styling.ColorLighterGray;
		}

		private string _targetDescription;
		public string TargetDescription
		{
			get => _targetDescription;
			set => SetProperty(ref _targetDescription, value);
		}

		private string _targetProgressText;
		public string TargetProgressText
		{
			get => _targetProgressText;
			set => SetProperty(ref _targetProgressText, value);
		}

		private string _nextCashRewardText;
		public string NextCashRewardText
		{
			get => _nextCashRewardText;
			set => SetProperty(ref _nextCashRewardText, value);
		}

		private Xamarin.Forms.Color _nextCashRewardTextColor;
		public Xamarin.Forms.Color NextCashRewardTextColor
		{
			get => _nextCashRewardTextColor;
			set => SetProperty(ref _nextCashRewardTextColor, value);
		}

		private Xamarin.Forms.Color _claimButtonTextColor;
		public Xamarin.Forms.Color ClaimButtonTextColor
		{
			get => _claimButtonTextColor;
			set => SetProperty(ref _claimButtonTextColor, value);
		}

		private bool _canClaimReward;
		public bool CanClaimReward
		{
			get => _canClaimReward;
			set => SetProperty(ref _canClaimReward, value);
		}

		private bool _shouldShow;
		public bool ShouldShow
		{
			get => _shouldShow;
			set => SetProperty(ref _shouldShow, value);
		}

		private double _progressPercent;
		public double ProgressPercent
		{
			get => _progressPercent;
			set => SetProperty(ref _progressPercent, value);
		}
	}
}
