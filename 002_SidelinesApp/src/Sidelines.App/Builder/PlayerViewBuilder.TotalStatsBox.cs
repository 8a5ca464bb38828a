/*
 * Builds the pieces of the player view that sit below the main profile: a stats box whose content
 * cycles between current-club numbers, career numbers and a transfer-history table, plus
 * navigation, swipe handling and several informational popups. The stats box keeps its chosen view
 * in `ui.Pref.PlayerStatTogglerPrefIndex`, so the last view picked is restored on the next build.
 * Every popup is assembled into a container from `ui.BuildPopupContainer` and then handed to
 * `ui.Popup`.
 */
using Acr.UserDialogs;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using Sidelines.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Forms.GridLength;

namespace Sidelines.App.Builder
{
	public partial class PlayerViewBuilder : ElroFenContentPage
	{
		/// <summary>
		/// Adds the header and box to `outerContainer` and renders the view stored in the
		/// preference index. With `usePreference` true, a render shows the stored view; with false,
		/// it first advances to the next view.
		/// </summary>
		void BuildPlayerTotalStatsBox(StackLayout outerContainer, bool usePreference = true)
		{
			var showGkStats = player.IsGoalkeeperPosition;

			var boxHeader = ui.BoxHeader("Career stats", lnkToggle);

			var container = ui.Stack(new View[] { });
			container.HasShadow = false;
			container.HeightRequest = _10Cm;

			// Renders the current preference index into `boxHeader` and `container`. The index is
			// wrapped to 0 whenever it falls outside 0..2, so an increment from 2 goes back to
			// current-club stats.
			void toggleNext()
			{
				if (!usePreference)
					ui.Pref.PlayerStatTogglerPrefIndex++;

				if (ui.Pref.PlayerStatTogglerPrefIndex < 0 || ui.Pref.PlayerStatTogglerPrefIndex > 2)
					ui.Pref.PlayerStatTogglerPrefIndex = 0;

				if (ui.Pref.PlayerStatTogglerPrefIndex == 0)
				{
					// For goalkeepers the first and second slots hold clean sheets and save
					// percentage instead of assists and goals.
					var numAssists = ((showGkStats) ? player.NumCleanSheetsClub + statOffsets.NumCleanSheets : player.NumAssistsCurrentClub + statOffsets.NumAssists);
					var playerShotsStopped = (player.NumShotsStoppedClub - statOffsets.NumShotsStopped);
					var playerShotsFaced = (player.NumShotsConcededClub - statOffsets.NumShotsConceded);
					// Percentage of shots stopped, rounded down and guarded against a zero
					// divisor. For example, 30 stopped and 10 conceded gives floor(3000 / 40) =
					// 75.
					int perc = (playerShotsStopped < 1) ? 0 : Math.Floor((playerShotsStopped * 100.0) / (playerShotsStopped + playerShotsFaced)).ToInt();
					int numGoals = (showGkStats) ? perc : player.NumGoalsCurrentClub + statOffsets.NumGoals;

					// Copies only the `Content` of a freshly built header, so the existing
					// `boxHeader` instance already placed in the layout is updated in place.
					boxHeader.Content = ui.BoxHeader("Current club stats", lnkToggle).Content;
					container.SetContent(ui.SexyNumberGrid(
									numAssists.NiceNumber(),
									numGoals.NiceNumber(),
									(player.NumGamesCurrentClub + statOffsets.NumGames).NiceNumber(),
									ui.Label((showGkStats) ? "Clean" + Environment.NewLine + "sheets" : "Assists"),
									ui.Label((showGkStats) ? "Shot %" + Environment.NewLine + "stopped" : "Goals"),
									ui.Label((showGkStats) ? "Games" + Environment.NewLine + "played" : "Games"),
									null));
				}
				else if (ui.Pref.PlayerStatTogglerPrefIndex == 1)
				{
					var numAssists = ((showGkStats) ? player.NumCleanSheetsCareer + statOffsets.NumCleanSheets : player.NumAssistsCareer + statOffsets.NumAssists);
					var playerShotsStopped = (player.NumShotsStoppedCareer - statOffsets.NumShotsStopped);
					var playerShotsFaced = (player.NumShotsConcededCareer - statOffsets.NumShotsConceded);
					int perc = (playerShotsStopped < 1) ? 0 : Math.Floor((playerShotsStopped * 100.0) / (playerShotsStopped + playerShotsFaced)).ToInt();
					int numGoals = (showGkStats) ? perc : player.NumGoalsCareer + statOffsets.NumGoals;

					boxHeader.Content = ui.BoxHeader("Career stats", lnkToggle).Content;
					container.SetContent(ui.SexyNumberGrid(
									numAssists.NiceNumber(),
									numGoals.NiceNumber(),
									(player.NumGamesCareer + statOffsets.NumGames).NiceNumber(),
									ui.Label((showGkStats) ? "Clean" + Environment.NewLine + "sheets" : "Assists"),
									ui.Label((showGkStats) ? "Shot %" + Environment.NewLine + "stopped" : "Goals"),
									ui.Label((showGkStats) ? "Games" + Environment.NewLine + "played" : "Games"),
									null));
				}
				else if (ui.Pref.PlayerStatTogglerPrefIndex == 2)
				{
					boxHeader.Content = ui.BoxHeader("Transfer history", lnkToggle).Content;

					// Falls back to the "No history available" label when the JSON fails to parse
					// or has no entries.
					if (player.TransferHistoryJson.TryFromJson(out TransferHistoryVm thvm) && thvm.Entries.HasItems())
					{
						// The Price column appears only if some entry is a real transfer; a
						// history made only of first-club entries has no prices to show.
						var wroteSums = thvm.Entries.Any(p => !p.IsFirstClub);

						var g = ui.Grid(wroteSums ? new[] { GridLength.Auto, GridLength.Auto, GridLength.Star } : new[] { GridLength.Auto, GridLength.Star })
									.AirLeftTiny().AirAboveSmall();

						g.AddRow();
						g.Add(ui.OrangeLabel("Date")
										.UpperSmall()
										.AirRight());
						if (wroteSums)
							g.Add(ui.OrangeLabel("Price")
										.UpperSmall()
										.AirRight());
						g.Add(ui.OrangeLabel("Transfer type")
									.UpperSmall());

						// Shows at most the five newest entries, ordered by their UTC tick
						// timestamp.
						foreach (var entry in thvm.Entries
										.OrderByDescending(x => x.DateTimeUtcTicks)
										.Take(5))
						{
							g.AddRow();
							g.Add(ui.Label(ui.Toolkit.ServerUtcTicksToLocalTime(entry.DateTimeUtcTicks).ShortDate())
										.AirRight());
							if (wroteSums)
								g.Add((entry.IsFirstClub)
											? ui.Placeholder
											: ui.CashIconStack(entry.PurchaseSum).AirRight());
							// Builds text such as "Sold to <team>", "<team> recruit" or "<team>
							// initial player". The team name opens that manager's view when
							// tapped.
							g.Add(ui.LabelFromSpans(
										ui.Span((entry.IsYouthSign || entry.IsFirstClub) ? null : "Sold to "),
										ui.Span(entry.PurchasingTeamName).LinkColor().MakeClickable(async () =>
										{
											await ui.ManagerViewBuilder.ShowManagerAsync(entry.PurchasingPublicManagerGuid,
															null, entry.PurchasingTeamName);
										}),
										ui.Span(entry.IsYouthSign ? " recruit" : entry.IsFirstClub ? " initial player" : null))
									.TailTruncate());
						}

						container.SetContent(g);
					}
					else
						container.SetContent(ui.VeryLightGrayLabel("No history available")
									.HorizCenter());
				}
			}

			// A non-zero stored index is honoured only if the player has career games; otherwise
			// the box falls back to a reduced current-club view.
			var initialStatView = ui.Pref.PlayerStatTogglerPrefIndex;

			if (initialStatView != 0)
			{
				var playerCareerGamesPlayed = player.NumGamesCareer + statOffsets.NumGames;

				if (playerCareerGamesPlayed > 0)
				{
					// `toggleNext` runs here only for a positive index; with the default
					// `usePreference` it shows the stored view without advancing.
					if (initialStatView > 0)
						toggleNext();
					outerContainer.Add(boxHeader);
					outerContainer.Add(container);
					AddTransferHistoryLink(lnkToggle);
				}
				else
				{
					// Resets the stored preference to current-club stats, so later builds start
					// there too.
					ui.Pref.PlayerStatTogglerPrefIndex = 0;

					var numAssists = ((showGkStats) ? player.NumCleanSheetsClub + statOffsets.NumCleanSheets : player.NumAssistsCurrentClub + statOffsets.NumAssists);
					var playerShotsStopped = (player.NumShotsStoppedClub - statOffsets.NumShotsStopped);
					var playerShotsFaced = (player.NumShotsConcededClub - statOffsets.NumShotsConceded);
					int perc = (playerShotsStopped < 1) ? 0 : Math.Floor((playerShotsStopped * 100.0) / (playerShotsStopped + playerShotsFaced)).ToInt();
					int numGoals = (showGkStats) ? perc : player.NumGoalsCurrentClub + statOffsets.NumGoals;

					// This fallback passes a third header argument and builds the number grid
					// without labels. It does not add the transfer-details link.
					boxHeader.Content = ui.BoxHeader("Current club stats", lnkToggle, true).Content;
					container.SetContent(ui.SexyNumberGrid(
									numAssists.NiceNumber(),
									numGoals.NiceNumber(),
									(player.NumGamesCurrentClub + statOffsets.NumGames).NiceNumber()));
					outerContainer.Add(boxHeader);
					outerContainer.Add(container);
				}
			}
			else
			{
				toggleNext();
				outerContainer.Add(boxHeader);
				outerContainer.Add(container);
				AddTransferHistoryLink(lnkToggle);
			}
		}

		/// <summary>
		/// Adds a "Transfer details" link into the container of `lnk`. Tapping it records a
		/// tracking event and then pushes a `TransferHistoryPage` for the current player.
		/// </summary>
		void AddTransferHistoryLink(ElroFenLink lnk)
		{
			var transferHistory = ui.Link("Transfer details", null, null, async () =>
			{
				ui.Track(Constants.TrackingEvents.ViewTransferHistory);

				await Navigation.PushAsync(new TransferHistoryPage(player.PlayerGuid));
			});

			lnk.AddToContainer(transferHistory);
		}

		/// <summary>
		/// Wires the previous and next links to show the neighbouring players and makes both links
		/// visible.
		/// </summary>
		void ShowPrevNextLinks(PlayerVm playerToTheLeft, PlayerVm playerToTheRight)
		{
			lnkViewPrev.MakeClickable(() => ShowPlayer(playerToTheLeft));
			lnkViewPrev.Show();
			lnkViewNext.Show();
			lnkViewNext.MakeClickable(() => ShowPlayer(playerToTheRight));
		}

		/// <summary>
		/// A left swipe shows the player to the right and a right swipe the player to the left,
		/// like turning a page. Each call adds another handler to the recognizers.
		/// </summary>
		void HandleSwipes(SwipeGestureRecognizer swipeLeft, SwipeGestureRecognizer swipeRight, PlayerVm playerToTheLeft, PlayerVm playerToTheRight)
		{
			swipeLeft.Swiped += (sender, args) => ShowPlayer(playerToTheRight);
			swipeRight.Swiped += (sender, args) => ShowPlayer(playerToTheLeft);
		}

		/// <summary>
		/// Shows a popup comparing one skill value of this player with the same skill in
		/// `skillsToCompareTo`. The layout uses four equal columns: this name, this value, the
		/// other value and the other name.
		/// </summary>
		async Task TrainingSchemeTooltip(int skillId, string playerName, string comparedToPlayername)
		{
			var skillName = ui.GetSkillName(skillId);
			var thisSkill = player.Skills[skillId];
			var othersSkill = skillsToCompareTo[skillId];

			var popupContainer = ui.BuildPopupContainer();
			popupContainer.Add(ui.BigHeaderLabel($"{skillName} comparison"));
			// Only the strictly higher value is bolded, so equal values leave both labels plain.
			popupContainer.Add(
				ui.Grid(Star, Star, Star, Star).AddRow()
					.Add(
						ui.Label(playerName)
							.VertiCenter()
							.HorizCenter()
							.TextHorizCenter())
					.Add(
						ui.WhiteHeaderLabel(thisSkill.NiceNumber())
							.BoldWhen(thisSkill > othersSkill)
							.HorizCenter()
							.VertiCenter())
					.Add(
						ui.WhiteHeaderLabel(othersSkill.NiceNumber())
							.BoldWhen(othersSkill > thisSkill)
							.HorizCenter()
							.VertiCenter())
					.Add(
						ui.Label(comparedToPlayername)
							.VertiCenter()
							.HorizCenter()
							.TextHorizCenter()));

			await ui.Popup(popupContainer);
		}

		/// <summary>
		/// Shows a fixed message naming the player by the first word of `playerName`.
		/// </summary>
		async Task TrainingSchemeTooltip(int skillId, string playerName)
		{
			var firstName = playerName.FirstWord();

			await ui.Popup("Training skill", firstName + " is working to improve this skill");
		}

		/// <summary>
		/// Shows the label and hides the link that revealed it, then fades the label in, all inside
		/// a `ui.Uif` callback.
		/// </summary>
		void ShowMoreInformation(Label lblMoreInformation, ElroFenGrid lnkShowMoreInformation)
		{
			ui.Uif(() =>
			{
				lblMoreInformation.Show();
				lnkShowMoreInformation.Hide();
				lblMoreInformation.FadeIn(1);
			});
		}

		async Task ShowNotEligiblePopup()
		{
			var stack = ui.BuildPopupContainer();
			stack.Add(ui.WhiteHeaderLabel("Player not eligible"));
			stack.Add(ui.Label(_sexyName + " is currently not eligible for selling"));
			stack.Add(ui.Label($"Valid reasons could be that the player has been transferred recently or has some contract details that prohibits it."));
			// The closing hint depends on the user's role: Junior Coaches are told they cannot
			// trade, while everyone else is asked to check free club places.
			if (Pref.IsJuniorCoach)
				stack.Add(ui.Label("As a Junior Coach you are not allowed to buy/sell players.", Resources.Colors.WarningYellow));
			else
				stack.Add(ui.Label("Check and make sure your club has enough places for this player.", Resources.Colors.WarningYellow));
			await ui.Popup(stack);
		}

		/// <summary>
		/// Explains that selling is locked by comparing `merit.Level` with
		/// `Constants.MinimumMeritLevelForBuyingSelling`, using `ui.MeritName` as the unit label.
		/// </summary>
		async Task ShowHowToUnlockSellingPopup(MeritVm merit)
		{
			var stack = ui.BuildPopupContainer();
			stack.Add(ui.BigHeaderLabel(ui.MeritName));
			stack.Add(ui.Label($"Your {ui.MeritName} is too low to unlock selling."));
			stack.Add(ui.Label($"Current: {merit.Level} {ui.MeritName}."));
			stack.Add(ui.Label($"Required: {Constants.MinimumMeritLevelForBuyingSelling} {ui.MeritName}."));
			await ui.Popup(stack);
		}
	}
}
