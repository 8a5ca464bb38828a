/*
 * Builds the settings screen and rebuilds all of it each time the page is navigated to, so every
 * checkbox starts from the current stored values. Device-only options are written to Pref as soon
 * as a box changes, and some then raise a data-change notification so other views redraw.
 * Club-level options go to the server through App.Api inside SpinDo, and club info is reloaded
 * afterwards so the page and the rest of the app see the server's state. The bottom of the page
 * holds an account-deletion button that unlocks after a countdown. It opens a confirmation box
 * that can log feedback, then deletes the account on the server, wipes local data and exits.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Sidelines.App.Domain.Controls;
using static Sidelines.App.Domain.Styling;
using Sidelines.App.Extensions;
using Sidelines.Shared;
using Xamarin.Forms;

namespace Sidelines.App.Page
{
	/// <summary>
	/// Page with the settings checkboxes, grouped into framed sections and shown inside the base
	/// page's Container.
	/// </summary>
	public class SettingsPage : Base.ElroFenContentPage
	{
		/// <summary>
		/// The layout is built on each OnNavigatedTo and not in the constructor, so checkbox states
		/// match Pref and ClubInfo at the time of the visit.
		/// </summary>
		public SettingsPage() : base(true, true)
		{
			this.BackPage = this.App.Page.HomeTabOverview;

			this.OnNavigatedTo += (sender, args) =>
			{
				this.UpdateView();
			};
		}

		/// <summary>
		/// Creates a completely new layout and swaps it into Container, so each call drops the
		/// previous controls and reads every initial checkbox value again; the badge handlers
		/// depend on this to show state the server changed.
		/// </summary>
		private void UpdateView()
		{
			this.Uif(() =>
			{
				var layout = this.StackVertical.VertiFillExp()
					.Add(this.BigHeaderLabel("Options"))
					.Add(this.SubBigHeaderLabel("Adjust SL to your liking").Smaller().Smaller())

					.Add(this.BoxHeader("Squad - Roster").AirAboveHuge())
					.Add(this.StackVertical.Add(this.CreateEnableRosterFullNamesCheckbox(),
						this.CreateEnableRosterExtraRolesCheckbox().AirAboveSmall(),
						this.CreateEnableRosterStarsCheckbox().AirAboveSmall(),
						this.CreateHighlightLineupInDataViewCheckbox().AirAboveSmall(),
						this.CreateEnablePlayerPerfColumnCheckbox().AirAboveSmall()).ToSmoothFrame(hasShadow: false))

					.Add(this.BoxHeader("Manager Stars & Badges").AirAboveBig())
					.Add(this.StackVertical.Add(this.CreatePinkBadgeCheckbox(),
						this.CreateSupporterBadgeCheckbox().AirAboveSmall(),
						this.CreatePremiumBadgeCheckbox().AirAboveSmall()).ToSmoothFrame(hasShadow: false))

					.Add(this.BoxHeader("Notifications (Beta)").AirAboveBig())
					.Add(this.StackVertical.Add(
						this.CreateNotifyAboutFreeTrainingReadyCheckbox(),
						this.CreateNotifyAboutUpcomingTournamentMatchCheckbox().AirAboveSmall(),
						this.CreateNotifyFreeTokensReadyCheckbox().AirAboveSmall(),
						this.CreateNotifyAboutScoutingMissionCompleteCheckbox().AirAboveSmall(),
						this.CreateNotifyAboutStadiumUpgradeCompleteCheckbox().AirAboveSmall(),
						this.CreateNotifyAboutSponsorshipDealExpiresSoonCheckbox().AirAboveSmall()
					).ToSmoothFrame(hasShadow: false))

					.Add(this.BoxHeader("Misc feature toggles").AirAboveBig())
					.Add(this.StackVertical.Add(this.CreateEnableTacticsGoToPageButtonCheckbox(),
						this.CreateDisableInternetConnectionDownNotificationCheckbox().AirAboveSmall(),
						this.CreatePremiumAutoDailyOnOffCheckbox().AirAboveSmall(),
						this.CreateHidePubWidgetCheckbox().AirAboveSmall(),
						this.CreateHideRecentTransfersWidgetCheckbox().AirAboveSmall()).ToSmoothFrame(hasShadow: false))

					.Add(this.BoxHeader("Interaction").AirAboveHuge())
					.Add(this.StackVertical.Add(this.CreateDisableVibrationsCheckbox(),
						this.CreateConfirmCampCheckbox().AirAboveSmall(),
						this.CreateConfirmTrainingCheckbox().AirAboveSmall()).ToSmoothFrame(hasShadow: false))

					.Add(this.BoxHeader("Privacy").AirAboveBig())
					.Add(this.StackVertical.Add(this.CreateKeepMyMeritsPrivateCheckbox(),
						this.CreateDontPubPostAboutMyMatchesCheckbox().AirAboveSmall()).ToSmoothFrame(hasShadow: false));

				AddServerSelector(layout);
				// The expanding spacer takes up the leftover height, which pushes the delete
				// button below it to the bottom when the options are shorter than the screen.
				layout.Add(HugeAir.VertiEndExp());
				AddAndCountInDeleteAccountButton(layout);

				this.Container.SetContent(layout);
			});
		}

		/// <summary>
		/// Supporter star toggle, saved on the server. The box is disabled and the label grayed
		/// when HasSupportedGame is false. Supporter and pink stars exclude each other on the
		/// server side, as the handler here and its mirror below show.
		/// </summary>
		private StackLayout CreateSupporterBadgeCheckbox()
		{
			var layout = this.StackHorizontal;
			var checkbox = this.Checkbox(ClubInfo?.ShowSupporterBadge == true, async args =>
			{
				// Captured before the API call because UpdateClubInfo below overwrites ClubInfo
				// with the post-change state.
				var hadPink = ClubInfo.UsePinkStar; //gets revoked by backend
				await this.SpinDo(() => this.App.Api.ShowSupporterBadge(args.Value), "Saving...", async result =>
				{
					// Club info is reloaded before the popup and before any rebuild, so UpdateView
					// reads the server's updated flags.
					await this.UpdateClubInfo();
					await this.Popup("Preference saved", "It may take some time and a match before this change is reflected everywhere");
					if (hadPink)
					{
						// A rebuild is needed only when the pink star was on; otherwise the box
						// the user just ticked already shows the right state and no other control
						// changed.
						this.UpdateView();
					}
				});
			});
			checkbox.IsEnabled = ClubInfo.HasSupportedGame;

			layout.Add(checkbox).Add(this.Label("Use supporter star\u00A0\u00A0", showAsFa: false).GrayIf(!ClubInfo.HasSupportedGame).VertiCenter())
				.Add(this.MetalRankImage(4).VertiCenter());

			return layout;
		}

		/// <summary>
		/// Pink star toggle, the mirror of the supporter one: it is enabled only once the pink star
		/// is unlocked, and it rebuilds the page when the supporter badge was on, so that box is
		/// redrawn unchecked.
		/// </summary>
		private StackLayout CreatePinkBadgeCheckbox()
		{
			var layout = this.StackHorizontal;
			var checkbox = this.Checkbox(ClubInfo?.UsePinkStar == true, async args =>
			{
				var hadPurple = ClubInfo.ShowSupporterBadge; //gets revoked by backend
				await this.SpinDo(() => this.App.Api.UsePinkStar(args.Value), "Saving...", async () =>
				{
					await this.UpdateClubInfo();
					await this.Popup("Preference saved", "It may take some time and a match before this change is reflected everywhere");
					if (hadPurple)
					{
						this.UpdateView();
					}
				});
			});
			checkbox.IsEnabled = ClubInfo.HasUnlockedPinkStar;
			layout.Add(checkbox)
				.Add(this.Label("Use pink star\u00A0\u00A0", showAsFa: false).VertiCenter().GrayIf(!ClubInfo.HasUnlockedPinkStar))
				.Add(this.MetalRankImage(8).VertiCenter());

			return layout;
		}

		/// <summary>
		/// Premium badge toggle. It affects no other option on the page, so after saving it reloads
		/// club info and shows the popup without rebuilding. Availability comes from
		/// DmClubInfo.HasPremium and the initial value from ClubInfo.
		/// </summary>
		private StackLayout CreatePremiumBadgeCheckbox()
		{
			var layout = this.StackHorizontal;
			var checkbox = this.Checkbox(ClubInfo?.ShowPremium == true, async args =>
			{
				await this.SpinDo(() => this.App.Api.ShowPremium(args.Value), "Saving...", async () =>
				{
					await this.UpdateClubInfo();
					await this.Popup("Preference saved", "It may take some time and a match before this change is reflected everywhere");
				});
			});
			checkbox.IsEnabled = DmClubInfo.HasPremium;
			layout.Add(checkbox)
				.Add(this.LabelFromSpans(
				this.Span("Show premium badge\u00A0").GrayIf(!DmClubInfo.HasPremium),
				this.SpanPremium().FontSize(12)).VertiCenter());

			return layout;
		}

		/// <summary>
		/// Server-side premium auto-accept switch. It saves without a popup, and the question icon
		/// beside the label opens an explanation of auto-accept and auto-delivery.
		/// </summary>
		private StackLayout CreatePremiumAutoDailyOnOffCheckbox()
		{
			var layout = this.StackHorizontal;
			var checkbox = this.Checkbox(ClubInfo?.IsPremiumAutoDailyOn == true, async args =>
			{
				await this.SpinDo(() => this.App.Api.SetPremiumAutoDailyOnOff(args.Value), "Saving...", async () =>
				{
					await this.UpdateClubInfo();
				});
			});
			checkbox.IsEnabled = DmClubInfo.HasPremium;
			layout.Add(checkbox).Add(this.LabelFromSpans(
				this.Span("Auto-accept & deliver challenges\u00A0\u00A0").GrayIf(!DmClubInfo.HasPremium),
				this.SpanPremium().FontSize(12),
				this.Span("\u00A0\u00A0"),
				this.MakeClickable(this.Span("question-circle").FaSolid().LinkColor(), async () =>
				{
					await this.Popup(this.StackVertical
						.Add(this.BigPopupHeaderLabel("Auto-accept & deliver"))
						.Add(this.Label("The sponsor challenge of the day will automatically be accepted when launching or playing Sidelines."))
						.Add(this.Air)
						.Add(this.Label("Auto-delivery of most challenges happens at the time the objectives are met."))
						.Add(this.Air)
						.Add((this.Label("Timed events (stadium capacity upgrade) must complete at least 30 minutes " +
							"before the deadline to get delivered in time by auto-delivery.")))
						.ToPopup());
				})));

			return layout;
		}

		/// <summary>
		/// Privacy option kept on the server. After saving, only club info is reloaded; the help
		/// icon shows what the option hides.
		/// </summary>
		private StackLayout CreateKeepMyMeritsPrivateCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(ClubInfo?.KeepMyMeritsPrivate == true, async args =>
			{
				await this.SpinDo(() => this.App.Api.KeepMyMeritsPrivate(args.Value), "Saving...", async () =>
				{
					await this.UpdateClubInfo();
				});
			}));
			layout.Add(this.LabelFromSpans(this.Span("Keep my merits private\u00A0\u00A0").Color(ColorWhite),
				this.MakeClickable(this.Span("question-circle").FaSolid().LinkColor(), async () =>
				{
					await this.Popup(this.StackVertical
						.Add(this.BigPopupHeaderLabel("Keep merits private"))
						.Add((this.Label("Your merits are hidden from managers viewing your profile. Merit score is still displayed.")))
						.ToPopup());
				})));

			return layout;
		}

		/// <summary>
		/// Server-side opt-out from Pub broadcasts of the user's matches, with a help popup that
		/// notes friendly matches are still broadcast.
		/// </summary>
		private StackLayout CreateDontPubPostAboutMyMatchesCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(ClubInfo?.DontPubPostAboutMyMatches == true, async args =>
			{
				await this.SpinDo(() => this.App.Api.DontPubPostAboutMyMatches(args.Value), "Saving...", async () =>
				{
					await this.UpdateClubInfo();
				});
			}));
			layout.Add(this.LabelFromSpans(this.Span("Disable Pub streaming of my matches\u00A0\u00A0").Color(ColorWhite),
				this.MakeClickable(this.Span("question-circle").FaSolid().LinkColor(), async () =>
				{
					await this.Popup(this.StackVertical
						.Add(this.BigPopupHeaderLabel("Live stream and result"))
						.Add((this.Label("This option can be checked if you prefer your matches and their results " +
										 "NOT to be broadcast to your Pub for streaming.")).AirBelow())
						.Add(this.Label("Friendly matches are always broadcast."))
						.ToPopup());
				})));

			return layout;
		}

		/// <summary>
		/// Local-only preference: the handler writes Pref straight away with no server call,
		/// spinner or refresh.
		/// </summary>
		private StackLayout CreateDisableVibrationsCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.DisableVibrations,
				args => { Pref.DisableVibrations = args.Value; }));
			layout.Add(this.Label("Disable vibration feedback").VertiCenter());

			return layout;
		}

		/// <summary>
		/// Local-only preference that stops the connection-down warning. The help popup explains
		/// when a user would need it.
		/// </summary>
		private StackLayout CreateDisableInternetConnectionDownNotificationCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.DisableInternetConnectionDownNotification,
				args => { Pref.DisableInternetConnectionDownNotification = args.Value; }));
			layout.Add(this.LabelFromSpans(this.Span("Disable connection down warning\u00A0\u00A0"),
				this.MakeClickable(this.Span("question-circle").FaSolid().LinkColor(), async () =>
				{
					await this.Popup(this.StackVertical
						.Add(this.BigPopupHeaderLabel("Connection down warning"))
						.Add((this.Label("If the 'connection down' warning shows up while you do have a connection, e.g. " +
										 "because of an atypical network configuration, check this box to disable the warning.")).AirBelow())
						.Add(this.Label("Default: unchecked."))
						.ToPopup());
				})));

			return layout;
		}

		/// <summary>
		/// Roster preferences that change how club data is drawn call NotifyClubInfoChanged after
		/// writing Pref, so views built from club info redraw with the new option without a reload
		/// from the server.
		/// </summary>
		private StackLayout CreateEnableRosterStarsCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.EnableRosterStars,
				args =>
				{
					Pref.EnableRosterStars = args.Value;
					this.App.Data.NotifyClubInfoChanged();
				}));
			layout.Add(this.Label("Enable 'favorite player' marking\u00A0\u00A0").VertiCenter())
				.Add(this.Label("star").FaRegular().VertiCenter().LinkColor());

			return layout;
		}

		private StackLayout CreateEnablePlayerPerfColumnCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.ShowPlayerPerfColumn,
				args =>
				{
					Pref.ShowPlayerPerfColumn = args.Value;
					this.App.Data.NotifyClubInfoChanged();
				}));
			layout.Add(this.Label("Show average player match performance").VertiCenter());

			return layout;
		}

		/// <summary>
		/// Writes only Pref and raises no notification, unlike the roster options above and below
		/// it.
		/// </summary>
		private StackLayout CreateHighlightLineupInDataViewCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.HighlightLineUpInDataView,
				args => { Pref.HighlightLineUpInDataView = args.Value; }));
			layout.Add(this.Label("Data view: highlight line-up players").VertiCenter());

			return layout;
		}

		private StackLayout CreateEnableRosterFullNamesCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.EnableRosterFullNames,
				args =>
				{
					Pref.EnableRosterFullNames = args.Value;
					this.App.Data.NotifyClubInfoChanged();
				}));
			layout.Add(this.Label("Show full names").VertiCenter());

			return layout;
		}

		private StackLayout CreateEnableRosterExtraRolesCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.EnableRosterExtraRoles,
				args =>
				{
					Pref.EnableRosterExtraRoles = args.Value;
					this.App.Data.NotifyClubInfoChanged();
				}));
			layout.Add(this.Label("Show captain and set piece labels").VertiCenter());

			return layout;
		}

		/// <summary>
		/// Pushes the change straight to the tactics page. The null-conditional calls skip this
		/// when that page is not there, and the async update is started without being awaited.
		/// </summary>
		private StackLayout CreateEnableTacticsGoToPageButtonCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.ShowGoToMatchButtonAtTacticsPage,
				args =>
				{
					Pref.ShowGoToMatchButtonAtTacticsPage = args.Value;
					this.App.Page?.SquadTabTactics?.UpdateShowToMatchButtonAsync();
				}));
			layout.Add(this.Label("Tactics: Show 'go to match' button").VertiCenter());

			return layout;
		}

		/// <summary>
		/// Confirmation preferences, stored only in Pref and read where camp bookings and hastened
		/// trainings are started.
		/// </summary>
		private StackLayout CreateConfirmCampCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.ConfirmCamp, args => { Pref.ConfirmCamp = args.Value; }));
			layout.Add(this.Label("Camp & Spa: confirm booking").VertiCenter());

			return layout;
		}

		private StackLayout CreateConfirmTrainingCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.ConfirmTraining, args => { Pref.ConfirmTraining = args.Value; }));
			layout.Add(this.Label("Training: confirm hastened sessions").VertiCenter());

			return layout;
		}

		/// <summary>
		/// After writing Pref, raises the pub-chat change notification, so views that react to it
		/// are refreshed for the new hide setting.
		/// </summary>
		private StackLayout CreateHidePubWidgetCheckbox()
		{
			var label = this.Label("Home: hide pub widget (solo players)").VertiCenter();
			var checkbox = this.Checkbox(Pref.HidePubWidget, args =>
			{
				Pref.HidePubWidget = args.Value;
				this.App.Data.NotifyPubChatChanged();
			});

			return this.StackHorizontal.Add(checkbox, label);
		}

		/// <summary>
		/// Stored in Pref only; no notification is raised.
		/// </summary>
		private StackLayout CreateHideRecentTransfersWidgetCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.HideRecentTransfersWidget,
				args =>
				{
					Pref.HideRecentTransfersWidget = args.Value;
				}));
			layout.Add(this.Label("Home: hide recent transfers widget").VertiCenter());

			return layout;
		}
		/// <summary>
		/// The notification options below each store a single Pref flag and do nothing else when
		/// changed.
		/// </summary>
		private StackLayout CreateNotifyAboutStadiumUpgradeCompleteCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.NotifyAboutStadiumUpgradeComplete, args => { Pref.NotifyAboutStadiumUpgradeComplete = args.Value; }));
			layout.Add(this.Label("Notify when a stadium upgrade completes").VertiCenter());

			return layout;
		}

		private StackLayout CreateNotifyAboutScoutingMissionCompleteCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.NotifyAboutScoutingMissionComplete, args => { Pref.NotifyAboutScoutingMissionComplete = args.Value; }));
			layout.Add(this.Label("Notify when a scouting mission completes").VertiCenter());

			return layout;
		}

		private StackLayout CreateNotifyAboutSponsorshipDealExpiresSoonCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.NotifyAboutSponsorDealExpiry, args => { Pref.NotifyAboutSponsorDealExpiry = args.Value; }));
			layout.Add(this.Label("Notify close to sponsorship contract expiry").VertiCenter());

			return layout;
		}
		private StackLayout CreateNotifyAboutFreeTrainingReadyCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.NotifyAboutFreeTrainingReady, args => { Pref.NotifyAboutFreeTrainingReady = args.Value; }));
			layout.Add(this.Label("Notify of squad training ready").VertiCenter());

			return layout;
		}
		private StackLayout CreateNotifyFreeTokensReadyCheckbox()
		{
			var layout = this.StackHorizontal;
			layout.Add(this.Checkbox(Pref.NotifyFreeTokensReady, args => { Pref.NotifyFreeTokensReady = args.Value; }));
			layout.Add(this.Label("Notify of free tokens from the Accountant").VertiCenter());

			return layout;
		}

		private StackLayout CreateNotifyAboutUpcomingTournamentMatchCheckbox()
		{
			return this.StackHorizontal
				.Add(this.Checkbox(Pref.NotifyAboutUpcomingTournamentMatch, args => { Pref.NotifyAboutUpcomingTournamentMatch = args.Value; }),
					this.Label("Notify of upcoming tournament match").VertiCenter());
		}

		private void AddServerSelector(StackLayout container)
		{
		}

		/// <summary>
		/// Adds the red deletion button disabled and counts down before enabling it. A normal
		/// account waits 5 seconds: the label reads "(5)", "(4)" … "(1)" one second apart, then
		/// becomes "Account deletion" and the button is enabled. For tester accounts the countdown
		/// is 100000000 seconds, and DeleteButtonText ignores the number, so the label stays on the
		/// "not available" text.
		/// </summary>
		private void AddAndCountInDeleteAccountButton(StackLayout container)
		{
			var isTesterAccount = Testing.IsGoogleTestEmail(Pref.AccountEmail) || Testing.IsSidelinesTesterEmail(Pref.AccountEmail);
			var countdownSec = isTesterAccount ? 100000000 : 5;

			// Local function, so the tester check and the countdown text share one rule for the
			// initial label and for every tick.
			string DeleteButtonText(int secondsLeftDisabled) => isTesterAccount ?
				"Account deletion not available on demo account"
				: $"Account deletion ({secondsLeftDisabled})";

			var button = this.Button(DeleteButtonText(countdownSec), OnDeleteAccountRequested, 5000)
				.Disable().Red().AirBelowBig();
			// The button is added and counted down inside one async UI callback. The one-second
			// Task.Delay yields between ticks, so the countdown does not block the page.
			this.Uif(async () =>
			{
				container.Add(button);
				for (int i = countdownSec; i > 0; i--)
				{
					button.Text = DeleteButtonText(i);
					await Task.Delay(1000);
				}

				button.Text = "Account deletion";
				button.Enable();
			});
		}

		/// <summary>
		/// Opens the deletion input box, which shows the manager and team names and limits feedback
		/// to maxFeedbackTextLength characters. Confirming runs the handler below, and Cancel
		/// leaves everything unchanged.
		/// </summary>
		private void OnDeleteAccountRequested()
		{
			const int maxFeedbackTextLength = 1000;
			this.ElroFenInputBox("Account deletion", this.StackVertical
				.Add(this.CreamLabel(ClubInfo?.ManagerName + " of " + ClubInfo?.TeamName).HorizCenter().AirBelowBig().MarginTop(-15))
				.Add(this.Label("Deleting your account is permanent."))
				.Add(this.Label("Both local and game server data will be deleted.").AirBelow())
				.Add(this.Label("If I may - what's your main reason for leaving SL?")),
				async (feedbackText) =>
				{
					// Feedback is logged only if at least three characters remain after trimming:
					// "ok " trims to "ok", length 2, and is not logged. Missing text is replaced
					// by empty before the check.
					if (feedbackText.DefaultTo(string.Empty).Trim().Length >= 3)
					{
						// The logged text is trimmed and cut to at most 1000 characters by
						// SubstrSafe, matching the input limit.
						Toolkit.LogInfoText("FEEDBACK DELETE ACCOUNT (" + ClubInfo?.ManagerName + " of " + ClubInfo?.TeamName + "): "
							+ feedbackText.Trim().SubstrSafe(0, maxFeedbackTextLength));
						this.Notify("Thank you for the feedback 👍", 2, true, false, false, false);
						// The pause lets the thank-you notice show before the deletion spinner
						// covers it.
						await Task.Delay(1000);
					}

					await this.SpinnerStartAsync("Deleting everything...");
					var response = await this.App.Api.DeleteMe();
					// Local data is wiped and the app closed only when ContinueWithAsync accepts
					// the server's response to DeleteMe.
					if (await this.ContinueWithAsync(response, true))
					{
						// Saved data is deleted before the spinner stops and the app exits, so the
						// next launch finds no saved data.
						Toolkit.DeleteSavedData();
						await this.SpinnerStopAsync();
						Toolkit.ExitApplication();
					}
				},
				"", string.Empty, false, "DELETE EVERYTHING", "Cancel", false, true, maxFeedbackTextLength, false);
		}
	}
}
