/*
 * Works out which step of the guided tutorial the club is on from club info and preferences. It
 * publishes the step text, progress, title and banner flags as bindable properties. Club-info and
 * tutorial-flag change events both run the same update, which holds a lock shared by all instances
 * so updates never interleave. UpdateTutorial checks its step chain top to bottom and the first
 * matching condition wins, so reordering branches changes which step users see. Progress between
 * the first and last step is reported to the server once per change.
 */
using System;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Home
{
	public class DmOverviewTutorial : DmBase
	{
		/// <summary>
		/// The lock is static, so it serializes updates across every instance, not just this one.
		/// </summary>
		private static readonly object UpdateLock = new object();
		/// <summary>
		/// Starts at 0, so the first reportable step always differs from it and gets sent.
		/// </summary>
		private int _lastSentTutorialProgressToServer;			// For reporting latest progress to server only when progress changes
		/// <summary>
		/// Set only after a pass with DisableTutorial true while the home overview page exists.
		/// From then on, a disabled tutorial short-circuits the whole update.
		/// </summary>
		private bool _hasProcessedAtLeastOnceWithTutorialDisabled;
		/// <summary>
		/// This is a plain auto-property with no change notification. Each full pass sets it; the
		/// disabled early return sets it to false.
		/// </summary>
		public bool IsOnFirstStep { get; set; }
		
		/// <summary>
		/// The constructor only subscribes, so nothing is computed until the first club-info or
		/// tutorial-flag event fires.
		/// </summary>
		public DmOverviewTutorial()
		{
			Data.OnClubInfoChanged += OnUpdateTutorialRequested;
			Data.OnTutorialFlagsChanged += OnUpdateTutorialRequested;
		}

		private void OnUpdateTutorialRequested(object sender, EventArgs e)
		{
			UpdateTutorial();
		}

		/// <summary>
		/// Unsubscribes both handlers and returns the same instance.
		/// </summary>
		public IDisposable Cleanup()
		{
			Data.OnClubInfoChanged -= OnUpdateTutorialRequested;
			Data.OnTutorialFlagsChanged -= OnUpdateTutorialRequested;
			return this;
		}

		private void UpdateTutorial()
		{
			lock (UpdateLock) {
				var c     = Data?.ClubInfo;
                var p = Pref;
				// Without preferences, club info, stadium or tactics, nothing is computed and
				// every property keeps its previous value.
				if (p == null || c?.Stadium == null || c.Tactics == null) {
					return;
				}

                // A null DisableTutorial does not count as disabled in this check.
                if (_hasProcessedAtLeastOnceWithTutorialDisabled && p.DisableTutorial==true) {
					IsOnFirstStep = false;
					return;
				}

				// Determine what tutorial step we should be at
				byte tutorialProgress;
				// Stadium level 0 is step 1. Level 1 is step 2 unless an upgrade is already
				// running; level 1 while upgrading falls through to the later checks.
				if (c.Stadium.StadiumLevel < 1) {
					MenuOptionClubColor = Domain.Styling.ColorGreen;
					TutorialStepText =
						"Welcome to Sidelines!" + Environment.NewLine +
						"This tutorial will teach you the basics." + Environment.NewLine +
						Environment.NewLine +
						"Let's start by getting your club a stadium." + Environment.NewLine +
						Environment.NewLine +
						"Using the menu above, enter the CLUB pages, and choose the STADIUM tab at the top.";
					tutorialProgress = 1;
				} else if (c.Stadium.StadiumLevel < 2 && !(c.Stadium.StadiumLevel == 1 && c.Stadium.IsUpgradingStadium)) {
					MenuOptionClubColor = Domain.Styling.ColorGreen;
					TutorialStepText =
						"Using the main menu above again, click CLUB, navigate left to the STADIUM tab, and start a capacity upgrade";
					tutorialProgress = 2;
				} else if (p.TutorialViewLeague == true) {
					TutorialStepText =
						"Swipe to the League tab to the right, or click 'League' in the top right corner of this page, and find your team in orange";
					tutorialProgress = 3;
				} else if (p.TutorialViewLeagueRewards == true) {
					TutorialStepText =
						"At the League tab, scroll to the top and click the gift icon to view the end of season rewards for your division";
					tutorialProgress = 4;
				} else if (c.AssistantId < 1) {
					TutorialStepText =
						"Visit Club > Assistant, hire an assistant and assign him a youth scouting mission";
					tutorialProgress = 5;
				} else if (p.TutorialAdjustWageBudget == true) {
					TutorialStepText =
						"Visit Club > Office and slightly increase the Wage Budget at the bottom of the page";
					tutorialProgress = 6;
				} else if (p.TutorialAssignRoster == true) {
					TutorialStepText =
						"Nice. Getting the hang of things!" + Environment.NewLine +
						Environment.NewLine +
						"Visit Squad and assign shirts #1 to #14." + Environment.NewLine +
						Environment.NewLine +
						"First, click a shirt number to assign," + Environment.NewLine +
						"then click the name of the player to assign it to.";
					tutorialProgress = 7;
				} else if (c.Tactics.CaptainPlayerGuid.NotValid()) {
					TutorialStepText =
						"Visit Squad > Tactics and select your captain, penalty taker and corner taker";
					tutorialProgress = 8;
				} else if (c.Tactics.PenaltyTakerPlayerGuid.NotValid()) {
					TutorialStepText =
						"Visit Squad > Tactics and select your preferred penalty taker and corner taker";
					tutorialProgress = 9;
				} else if (c.Tactics.CornerTakerPlayerGuid.NotValid()) {
					TutorialStepText =
						"Visit Squad > Tactics and select your preferred corner taker";
					tutorialProgress = 10;
				} else if (p.TutorialTacticsPlaystyles == true) {
					TutorialStepText =
						"Visit Squad > Tactics and click a playstyle to learn about different playstyles";
					tutorialProgress = 11;
				} else if (p.TutorialLearnEnergy == true) {
					TutorialStepText =
						"At Squad > Roster, click a player name and then the yellow 'Energy' text. High energy is important for optimal performance.";
					tutorialProgress = 12;
				} else if (p.TutorialRenamePlayer == true && c.IsNextPlayerRenameFree) {
					TutorialStepText =
						"Great! A few more quick steps and done." + Environment.NewLine +
						"Let's give one of your players a nickname."+Environment.NewLine+
						Environment.NewLine+
						"Back at Squad > Roster, click a player and choose 'Nick' from the action menu.";
					tutorialProgress = 13;
				} else if (p.TutorialClaimAMerit == true) {
					TutorialStepText =
						"Visit Merits, scroll down to" + Environment.NewLine +
						"'A First Order of Business' (highlighted)," + Environment.NewLine +
						"or any other completed merit," + Environment.NewLine +
						"and claim its reward";
					tutorialProgress = 14;
				} else if (p.TutorialPlayAMatch == true) {
					TutorialStepText =
						"Play a match!";
					tutorialProgress = 15;
				} else if (p.TutorialClaimFreeTokens == true && c.NumGamesPlayed>0 && c.CanClaimFreeTokens) {
					MenuOptionClubColor = Domain.Styling.ColorGreen;
					TutorialStepText =
						"Great! Hopefully you won that match!" + Environment.NewLine +
						Environment.NewLine +
						"There are some free Tokens every day." + Environment.NewLine +
						"These are useful for speeding things up." + Environment.NewLine +
						"Let's grab today's, at Club > Accountant!";
					tutorialProgress = 16;
				}  else if (c.Stadium != null && c.Stadium.StadiumLevel < 3 && !(c.Stadium.StadiumLevel==2 && c.Stadium.IsUpgradingStadium)) {
					TutorialStepText =
						"A bigger stadium means more tickets sold!" + Environment.NewLine +
						Environment.NewLine +
						"At Club > Stadium, start a capacity upgrade." + Environment.NewLine+
						"Also - let's try charging 11 per ticket now 👍";
					tutorialProgress = 17;
				}  else if (p.TutorialAdjustTicketPrice == true) {
					TutorialStepText =
						"Visit Club > Stadium and set ticket price to 11." + Environment.NewLine +
						"Also check out the ticket price (?) information.";
					tutorialProgress = 18;
				} else if (p.TutorialLearnAboutTicketPricing == true) {
					TutorialStepText =
						"Final step: Ticket pricing" + Environment.NewLine +
						Environment.NewLine +
						"Increasing home match income is very useful." + Environment.NewLine +
						Environment.NewLine +
						"Go to Club > Stadium and click the (?) icon to learn about ticket pricing";
					tutorialProgress = 19;
				} else {
					HasCompletedTutorial = true;
					TutorialStepText =
						"Congratulations!" + Environment.NewLine +
						"You've mastered the basics of Sidelines 👌" + Environment.NewLine +
						Environment.NewLine +
						"Next step:" + Environment.NewLine +
						"Build your dream team and conquer the league!" + Environment.NewLine +
						Environment.NewLine +
						"Unlock merits, formations, sponsorship, tournament access, squad training, health club, stadium facilities and more on the way!" + Environment.NewLine +
						Environment.NewLine +
						"Lastly, 'The Pub' (below) is a great place to chat or get more tips!";
					tutorialProgress = 20;
				}

				IsOnFirstStep = tutorialProgress == 1;

				// Update other UI elements that depend on the tutorial progress.
				var lastTutorialStepIndex = 20;

				TutorialCanBeDismissed = HasCompletedTutorial || c.NumGamesPlayed >= 50;  // A subset of clubs cannot complete all steps in the tutorial, so else or they'll get stuck with a tutorial banner. So, they can dismiss it if they want.
				TutorialShouldShowEarlyStepsExtraInfo = tutorialProgress <= 2;			// When they need help for the first 2 steps, we can provide extra info
				// Steps 1 to 3 leave the club menu color as set above or by an earlier pass while
				// the tutorial is enabled.
				if (tutorialProgress>3 || p.DisableTutorial == true) MenuOptionClubColor = Domain.Styling.LinkColor;
				// A null DisableTutorial also hides the banner, because null == false evaluates to
				// false.
				TutorialShouldShow = p.DisableTutorial == false && c.NumGamesPlayed < 50;   // Hide the menu banner "Tutorial" if the tutorial is disabled or if > 50 games played.
				ShouldShowStuckButton = TutorialShouldShow;

				// Update server with the tutorial progress.
				if (_lastSentTutorialProgressToServer != tutorialProgress && TutorialShouldShow && tutorialProgress < lastTutorialStepIndex && tutorialProgress > 1) {
					_lastSentTutorialProgressToServer = tutorialProgress;
					Api.SetTutorialProgress(tutorialProgress);
				}

				// The title, percentage and the disabled marker are updated only while the home
				// overview page exists.
				var pageHomeTabOverview = App.Page?.HomeTabOverview;
				if (pageHomeTabOverview != null) {
					var title = tutorialProgress <= 1 ? "Quick Tutorial" : "Tutorial";
					// For example, step 7 gives 7 * 100 / 20 = 35, shown as "Tutorial" plus two
					// non-breaking spaces and "35%". Step 1 reads "Quick Tutorial", and step 20
					// (100) shows no percentage.
					TutorialProgress = tutorialProgress * 100d / lastTutorialStepIndex;
					if (tutorialProgress > 1 && TutorialProgress < 100) title += "\u00A0\u00A0" + $"{TutorialProgress.ToInt()}%";
					TutorialTitle = title;
					if (p.DisableTutorial == true) {
						_hasProcessedAtLeastOnceWithTutorialDisabled = true; // Useful for asking about if the tutorial is still there after user has changed DisableTutorial to true.
					}
				}
			}
		}

		private bool _shouldShowStuckButton;
		public bool ShouldShowStuckButton
		{
			get => _shouldShowStuckButton;
			set => SetProperty(ref _shouldShowStuckButton, value);
		}

		/// <summary>
		/// Holds the 0–100 share of the 20 steps. It changes only on passes where the home overview
		/// page exists.
		/// </summary>
		private double _tutorialProgress;
		public double TutorialProgress
		{
			get => _tutorialProgress;
			set => SetProperty(ref _tutorialProgress, value);
		}

		private string _tutorialStepText;
		public string TutorialStepText
		{
			get => _tutorialStepText;
			set => SetProperty(ref _tutorialStepText, value);
		}

		/// <summary>
		/// Starts as LinkColor. Steps 1, 2 and 16 switch it to green; steps above 3 or a disabled
		/// tutorial switch it back.
		/// </summary>
		private Color _menuOptionClubColor = Domain.Styling.LinkColor;
		public Color MenuOptionClubColor
		{
			get => _menuOptionClubColor;
			set => SetProperty(ref _menuOptionClubColor, value);
		}

		private bool _hasCompletedTutorial;
		public bool HasCompletedTutorial
		{
			get => _hasCompletedTutorial;
			set => SetProperty(ref _hasCompletedTutorial, value);
		}

		private bool _tutorialCanBeDismissed;
		public bool TutorialCanBeDismissed
		{
			get => _tutorialCanBeDismissed;
			set => SetProperty(ref _tutorialCanBeDismissed, value);
		}

		private bool _tutorialShouldShowEarlyStepsExtraInfo; 
		public bool TutorialShouldShowEarlyStepsExtraInfo
		{
			get => _tutorialShouldShowEarlyStepsExtraInfo;
			set => SetProperty(ref _tutorialShouldShowEarlyStepsExtraInfo, value);
		}

		private bool _tutorialShouldShow;
		public bool TutorialShouldShow
		{
			get => _tutorialShouldShow;
			set => SetProperty(ref _tutorialShouldShow, value);
		}

		private string _tutorialTitle;
		public string TutorialTitle
		{
			get => _tutorialTitle;
			set => SetProperty(ref _tutorialTitle, value);
		}
	}
}
