/*
 * Runs the app's startup sequence behind a splash screen and sends the user to the correct first
 * page. InitializeAsync checks storage and works out screen scale factors, then creates the
 * fallback pages. It branches to onboarding when no server host is stored, loads start data from
 * the server, and reacts to the result codes it gets back. If the club loads, it builds the main
 * pages, starts the periodic refresh service with the jobs from AddPeriodicJobs, and then either
 * resumes an interrupted match or opens the home tab. Two static timestamps record the start and
 * end of a completed run for GetInitTimeInSec.
 */
using Sidelines.App.Service;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Microsoft.AppCenter;
using Sidelines.ViewModels;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.Shared;

namespace Sidelines.App.Page
{
	public class InitPage : ElroFenContentPage
	{
		#region INIT

		public InitPage() : base(true, true)
		{

			// The label starts empty, and InitializeAsync fills in its text as each stage begins.
			_loadingTextLabel = WhiteHeaderLabel("");

			// The expanding placeholders above and below share the spare height, so the title and
			// status label sit in the vertical middle.
			Container.Add(
				Placeholder.VertiCenterExp(),
				BigHeaderLabel("SIDELINES")
					.MarginBottom(5),
				_loadingTextLabel
					.HorizCenter()
					.MarginBottom(20),
				Placeholder.VertiEndExp());

		}

		private readonly Label _loadingTextLabel;
		/// <summary>
		/// These are static, so they hold the last run's times for every instance and for
		/// GetInitTimeInSec.
		/// </summary>
		private static DateTime _initStartAt;
		private static DateTime _initCompleteAt;

		/// <summary>
		/// Shrinks the view from maxScale back to 1 in ten steps about 6 ms apart. With the default
		/// 1.05, each step removes 0.005.
		/// </summary>
		private async Task PopInView(View view, double maxScale = 1.05)
		{
			view.Scale = maxScale;
			double remainingToScale = maxScale - 1;
			double scaleToLosePerStep = remainingToScale / 10;

			for (int i = 0; i < 10; i++)
			{
				view.Scale -= scaleToLosePerStep;
				await Task.Delay(6);
			}

			// Sets exactly 1 at the end so repeated floating-point subtraction cannot leave the
			// view slightly scaled.
			view.Scale = 1;
		}

		/// <summary>
		/// The end stamp is set only when init reaches the home tab, so until then this measures
		/// against the default DateTime value.
		/// </summary>
		public static double GetInitTimeInSec() => _initCompleteAt.Subtract(_initStartAt).TotalSeconds;

		public async Task InitializeAsync()
		{
			_initStartAt = DateTime.Now;

			//Test if we can save and load stuff
			if (!Toolkit.TestStorage())
			{
				// Returns before any page, preference or job is set up, leaving the user on this
				// splash page with the error.
				await PopupError(
					"Unable to load and save crucial manager data to device. Please give the necessary permissions.");
				return;
			}

			LogInitStep("App init started. ServerHost = " + Pref?.ServerHost);

			// The rest of init runs on the UI thread, because it creates pages and changes the
			// label text.
			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				// Converts pixels to density-independent units and divides by a reference size.
				// For example, 1560 px high at density 2 is 780, so Hsm is 1.0, and 1080 px wide
				// at density 3 is 360, so Wsm is 1.0.
				Pref.Hsm = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density / 780d;
				Pref.Wsm = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density / 360d;
				
				// Total RAM is read from the device only once, when nothing has been stored yet.
				if (Pref.DeviceTotalRam < 1)
				{
					Pref.DeviceTotalRam = AndroidHooks.GetDeviceTotalRamInMb();
				}

				Toolkit.ForceCanWorkUntil = DateTime.Now.AddSeconds(20); 

				// These pages exist before any branch below, because the onboarding,
				// manager-invalid and error paths may navigate to them.
				App.Page.MaintenancePage = new MaintenancePage();
				App.Page.UnknownManagerPage = new UnknownManagerPage();
				App.Page.TeamIntroductionPage = new TeamIntroductionPage();
				App.Page.CreateNewManagerPage = new CreateNewManagerPage();

				_loadingTextLabel.Text = "Establishing connection";

				await PopInView(_loadingTextLabel);

				// Case: User has not used the game before
				if (Pref.ServerHost?.Length < 5)
				{
					// A user with no host may still have a refresh service left from earlier, so
					// it is stopped to keep its jobs from calling a server.
					if (App.PeriodicRefreshService != null)
					{
						Toolkit.LogErrorText("User without serverhost had PeriodicService running. Stopping it.");

						App.PeriodicRefreshService.Stop();
					}

					await App.Page.UnknownManagerPage.NavigateTo();
					return;
				}

				LogInitStep("Before UpdateInitData");
				await Data.UpdateInitData();
				LogInitStep("After UpdateInitData");

				_loadingTextLabel.Text = "Loading club data";
				await PopInView(_loadingTextLabel);

				var loadTimeWatch = Stopwatch.StartNew();

				LogInitStep("Before GetStartPackage");
				await Data.GetStartPackage();
				LogInitStep("After GetStartPackage");

				// The code is read right after GetStartPackage, before later calls can overwrite
				// it. It is also passed to HandleError below.
				int errorResultCodeAfterStartPackage = Data.LastErrorResultCode;

				// Any code of zero or above is shown for 5 s. Init then waits 5 s so the message
				// can be read before navigation replaces the page.
				if (errorResultCodeAfterStartPackage > -1)
				{
					Notify(
						$"Status code: {errorResultCodeAfterStartPackage}. If problem please send this code to support@game.example",
						5);

					await Task.Delay(5000);
				}

				if (Data.ClubInfo.ResultCode == ResultCode.ManagerIdInvalid)
				{
					LogInitStep("ClubInfo RC: invalid mgr");

					// Case: The manager was deleted. Perhaps check if the local Pref.ManagerId seems valid.
					if (Pref.ManagerId != Guid.Empty)
					{
						LogInitStep("Pref.ManagerId looks valid, delete");
						// The host is kept across DeleteSavedData, so the restarted app reconnects
						// to the same server and registers a fresh manager.
						string hostCopy = App.Pref.ServerHost;
						Toolkit.DeleteSavedData();
						App.Pref.ServerHost = hostCopy;
						await Toolkit.RestartApplicationAsync();
						return;
					}

					// Case: The manager was never created.
					LogInitStep("Boot with no mgr id, assume new mgr");
					await App.Page.UnknownManagerPage.NavigateTo();
					return;
				}

				// During maintenance, init stops here without navigating or starting jobs.
				if (Data.IsMaintenance)
				{
					return;
				}

				// Probably a new async attempt to retrieve clubinfo from startpackage?
				await Toolkit.WaitFor(
					() => App.DmClubInfo?.IsClubInfoRetrieved ?? false,
					"Init: App.DmClubInfo to get ClubInfo from startpackage evt");

				#region Unlikely but possible responses from server.
				// A null ClubInfo also takes this branch, because the null-conditional result is
				// not equal to Success.
				if (ClubInfo?.ResultCode != ResultCode.Success)
				{
					LogInitStep($"Boot RC {ClubInfo?.ResultCode}");
					await HandleError(ClubInfo, errorResultCodeAfterStartPackage);

					return;
				}
				#endregion Unlikely but possible responses from server.

				LogInitStep(ClubInfo.ManagerName + " of " + ClubInfo.TeamName + " at v3.48 recognized");

				AppCenter.SetUserId(ClubInfo.ManagerName + " of " + ClubInfo.TeamName);

				// Force load of trainer pool
				_ = Trainer.AllTrainers;

				// Ensure that users wont stay muted forever :)
				if (Pref.MutedPublicManagerGuids.Contains(ClubInfo.MyPublicManagerGuid))
				{
					// A new set is built and assigned back, so the change goes through the Pref
					// setter instead of editing the stored set in place.
					var newMutedGuidsList = new List<Guid>(Pref.MutedPublicManagerGuids);
					newMutedGuidsList.Remove(ClubInfo.MyPublicManagerGuid);
					Pref.MutedPublicManagerGuids = newMutedGuidsList.ToHashSet();
				}

				App.Page.LoadPages();

				LogInitStep("App.Page.LoadPages() complete");

				// Players who still have to pick a starting squad leave here, before dependents
				// are notified and before any periodic job is added.
				if (Data.ClubInfo.ShouldChooseStartingPlayers)
				{
					await App.Page.TeamIntroductionPage.NavigateTo();
					return;
				}

				// Signal to many parts of the app that StartPackage items are available
				Data.NotifyStartPackageDependentsChanged();

				App.Data.NotifyPubChatChanged();
				App.Data.NotifyHistoricMatchListChanged();
				App.Data.NotifyMessagesChanged();

				App.Notif.ConsiderNotifyingSponsorshipDealExpiresSoon();

				// Ensure the replay list is in mem from device
				await Toolkit.GetReplaysCopyAsync();

				// Ensure the pub chat entries list is in mem from device
				await Toolkit.GetPubChatEntriesCopyAsync();

				// Ensure last match is retrieved
				Toolkit.LoadLastMatchFromDevice();

				#region Add jobs

				// The service is created before AddPeriodicJobs, and that method and the page
				// timer methods register against App.PeriodicRefreshService.
				App.PeriodicRefreshService = new PeriodicRefreshService();
				
				AddPeriodicJobs();

				// Wont be retrieving this data just yet as it was retrieved with startpackage.
				// This roll is delayed to avoid annoying unnecessary repeated user-initiated
				// data retrievals!
				DelayJobsRetrievingDataAlreadyRetrievedInStartPackage();

				App.PeriodicRefreshService.Start();
				// Fetches pub chat right away instead of waiting for the job's first 10 s period.
				await App.PeriodicRefreshService.RunNow("PubChatRefresh");

				#endregion Add jobs

				await EnsureHasMailedD1TeamAboutSeasonMissions();

				DeviceDisplay.KeepScreenOn = false;

				// Allow brief hiccup before running things removing buttons from screen..
				Toolkit.ForceCanWorkUntil = DateTime.Now.AddSeconds(5); 

				// Get past init times, appending current init time, and only keep past 9
				// We will use the avg of these 10 to calculate timesplits for future inits.
				var newInitMsTimes = new List<long>(Pref.InitTimesMs.TakeLast(9));
				// The stopwatch was started just before GetStartPackage, so this time covers data
				// loading rather than the whole init. With 12 stored times, the last 9 are kept
				// and this one is added, giving 10.
				newInitMsTimes.Add(loadTimeWatch.ElapsedMilliseconds);
				Pref.InitTimesMs = newInitMsTimes;

				LogInitStep($"App init completed in {_initStartAt.SecondsSince(1).Round(1)}s");

				// Case: The program froze while in match or lost connection while in match.
				// Resume the match.
				if (Toolkit.LastMatch?.MatchEvents?.HasItems() == true)
				{
					// By setting this flag, the
					// PeriodicRefreshService wont
					// close the match - early next time.
					Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(3);

					// This path returns without setting the completion stamp and without opening
					// the home tab. The match view is shown instead.
					await Popup(
						"Resuming match",
						"Your last match was interrupted, and will now resume." +
						Environment.NewLine + Environment.NewLine +
						"Match events previously seen are replayed in fast-forward.");

					// Wait another 3 seconds so the user noticed the text!
					await Task.Delay(3000);

					// Close all and keep pub chat open
					await Toolkit.CloseAllPopupsAsync();

					// Replays the match saved on the device.
					await Toolkit.ShowMatchAsync(Toolkit.LastMatch, false, false);

					return;
				}

				_initCompleteAt = DateTime.Now;

				await App.Page.HomeTabOverview.NavigateTo();
			});
		}

		private async Task EnsureHasMailedD1TeamAboutSeasonMissions()
		{
			// The flag is set before the message is added, so the message is written at most once
			// per stored preference, even if adding it then fails.
			if (ClubInfo?.DivisionId == 1 && Pref.HasMailedD1TeamAboutSeasonMissions == false)
			{
				Pref.HasMailedD1TeamAboutSeasonMissions = true;

				await App.MessageService.AddMessageAsync(
					"Welcome to D1!" + Environment.NewLine +
					"Feature unlocked: Season missions" + Environment.NewLine +
					"Check out league season rewards for more info!",
					flagAsNew: true);
			}
		}

		/// <summary>
		/// Marks these jobs as just run, so each one waits a full period before asking the server
		/// again for data the start package already supplied.
		/// </summary>
		private void DelayJobsRetrievingDataAlreadyRetrievedInStartPackage()
		{
			// Suppress other widgets to query the server for same data after a minute
			App.PeriodicRefreshService.FlagAsHasRunNow("MyDivisionRefresh");
			App.PeriodicRefreshService.FlagAsHasRunNow("PeriodicSpotlightRefresh");
			App.PeriodicRefreshService.FlagAsHasRunNow("TournamentInfoRefresh");
			App.PeriodicRefreshService.FlagAsHasRunNow("GetNewRecentTransfersData");
			App.PeriodicRefreshService.FlagAsHasRunNow("PubInfoRefresh");
			App.PeriodicRefreshService.FlagAsHasRunNow("UpdateDailyChallenge");
			App.PeriodicRefreshService.FlagAsHasRunNow("PeriodicPlayerListRefresh");
			App.PeriodicRefreshService.FlagAsHasRunNow("WeeklyChallengeInfoRefresh");
		}

		/// <summary>
		/// Each job has a name, a period number, an async guard that is checked before running, and
		/// either a runFunc or a runAction. Jobs that reach into server data require
		/// Data.IsMaintenance to be false.
		/// </summary>
		public void AddPeriodicJobs()
		{
			#region Every 10 seconds

			// Runs only on the home tab container or while in the pub, and only when the pub
			// widget is shown and a pub is set.
			App.PeriodicRefreshService.AddJob("PubChatRefresh", 10,
				async () => await CanWorkAsync()
					&& Pref?.HidePubWidget == false
					&& ClubInfo.Pub.IsNotEmpty() 
					&& Data?.IsMaintenance == false 
					&& (App.MainPage == App.Page.HomeTabContainer || Toolkit.IsInPub),
				runFunc: Data.UpdatePubChat);

			// Only run query based on ClubInfo status, not today.
			App.PeriodicRefreshService.AddJob("PubInfoRefresh", 60,
				async () => await CanWorkAsync()
					&& Pref?.HidePubWidget == false
					&& ClubInfo.Pub.IsNotEmpty() 
					&& Data?.IsMaintenance == false,
				runFunc: Data.UpdatePubInfo);

			App.PeriodicRefreshService.AddJob("PeriodicPlayerListRefresh", 62,
				async () => await CanWorkAsync()
					&& Data?.IsMaintenance == false,
				runFunc: Data.UpdatePlayerList);

			App.PeriodicRefreshService.AddJob("GetNewRecentTransfersData", 10,
				async () => await CanWorkAsync()
					&& Pref?.HideRecentTransfersWidget == false
					&& Data?.IsMaintenance == false,
				runFunc: Data.UpdateRecentTransfers);

			// Refreshes the home feed from data that GetNewRecentTransfersData has already
			// fetched, and only while the overview page is open.
			App.PeriodicRefreshService.AddJob("UpdateNewRecentTransfersFeed", 5,
				async () => await CanWorkAsync()
					&& await IsOnPageSafeAsync(App.Page.HomeTabOverview),
				runAction: App.Page.HomeTabOverview.UpdateRecentTransfersFeed);

			App.PeriodicRefreshService.AddJob("TournamentInfoRefresh", 30,
				async () => await CanWorkAsync()
					&& Data?.IsMaintenance == false, runFunc: Data.UpdateTournament);

			App.PeriodicRefreshService.AddJob("PeriodicSpotlightRefresh", 64,
				async () => await CanWorkAsync()
					&& Data?.IsMaintenance == false,
				runFunc: Data.UpdateSpotlight);

			App.PeriodicRefreshService.AddJob("WeeklyChallengeInfoRefresh", 60,
				async () => await CanWorkAsync()
					&& Data?.IsMaintenance == false,
				runAction: () =>
				{
					Data.UpdateWeeklyChallengeInfo();
				});

			App.PeriodicRefreshService.AddJob("MyDivisionRefresh", 66,
				async () => await CanWorkAsync()
					&& Data?.IsMaintenance == false, 
				runFunc: Data.UpdateMyDivision);

			#endregion

			#region Wake every 0.8 seconds

			// Here the guard's checks come after True(), so the job runs only while the home tab
			// container is the main page. Null is passed for runFunc, and the countdown method is
			// the runAction.
			App.PeriodicRefreshService.AddJob("LeagueSeasonEndCountdown", 0.8,
				async () => await True() && App.MainPage != null && App.Page?.HomeTabContainer != null && App.MainPage == App.Page.HomeTabContainer,
				null, App.Page.HomeTabLeague.UpdateLeagueSeasonEndCountdown);

			// Tries to queue every 4 s, but only while Toolkit reports that a match search is
			// active.
			App.PeriodicRefreshService.AddJob("QueueForMatch", 4,
				async () => await True() && Toolkit.IsLookingForMatch,
				App.Page.MatchTabFindMatch.QueueForMatch);

			#endregion

			#region Wake every 1 second

			App.PeriodicRefreshService.AddJob("RunScheduler", 1,
				async () => await CanWorkAsync() && Data?.IsMaintenance == false,
				runAction: App.Scheduler.ProcessScheduledTasks);

			App.PeriodicRefreshService.AddJob("CheckForEventCodes", 8,
				async () => await CanWorkAsync() && Data?.IsMaintenance == false,
				runAction: App.Api.GetAndHandleNewEventCodes);

			#endregion

			#region Wake every 5/10 seconds

			// Forces a collection only when the user has stayed on one tab for at least 60 s, the
			// overview has been loaded and the app is visible.
			App.PeriodicRefreshService.AddJob("IdleGarbageCollect", 10,
				async () => await CanWorkAsync() 
							&& Toolkit.GetTimeOnCurrentTabInSec() >= 60
							&& App.Page.HomeTabOverview?.HasBeenLoadedAndNavigatedTo == true
							&& AndroidHooks.IsAppVisible(), 
				runAction: () =>
				{
					// An exception is logged here instead of propagating out of the job.
					try
					{
						// Run GC to ensure everything is optimized.
						// Bug or not, without this, memory is used up 
						// by something heavily.
						GC.Collect();
					}
					catch (Exception ex)
					{
						Toolkit.LogException(ex, "Periodic GC on idle");
					}
				});

			// The && chain short-circuits. Only when MyAssistant is non-null and on a mission is
			// MissionFinishTimeUtcTicks read, and the assistant is refreshed once that time has
			// probably passed.
			App.PeriodicRefreshService.AddJob("ScoutMissionUpdate", 5,
				async () => await CanWorkAsync()
					&& Data.MyAssistant?.IsOnAMission == true
					&& Data?.IsMaintenance == false
					&& Toolkit.IsServerTimeUtcProbablyInThePast(Data.MyAssistant.MissionFinishTimeUtcTicks), Data.UpdateMyAssistant);

			// This job and the stadium check both call UpdateClubInfo once a server-side finish
			// time has probably passed. The stored-host check keeps them quiet for users without a
			// server.
			App.PeriodicRefreshService.AddJob("IsTrainingFreeAgainCheck", 5,
				async () => await CanWorkAsync()
					&& ClubInfo?.IsNextTrainingTokenFree == false
					&& Data?.IsMaintenance == false
					&& Pref?.ServerHost?.Length >= 5 
					&& Toolkit.IsServerTimeUtcProbablyInThePast(ClubInfo.NextTokenFreeTrainingTimeUtcTicks), Data.UpdateClubInfo);

			App.PeriodicRefreshService.AddJob("StadiumUpgradeFinishedCheck", 5,
				async () => await CanWorkAsync()
					&& ClubInfo?.Stadium?.IsUpgradingStadium == true
					&& Data?.IsMaintenance == false
					&& Pref?.ServerHost?.Length >= 5 
					&& Toolkit.IsServerTimeUtcProbablyInThePast(ClubInfo.Stadium.StadiumFinishedUpgradingTimeUtcTicks), Data.UpdateClubInfo);

			// Polls only for a deal that is present and not yet flagged as expired, and stops once
			// the refresh marks it expired.
			App.PeriodicRefreshService.AddJob("SponsorExpiredCheck", 5,
				async () => await CanWorkAsync()
					&& Data.MySponsorDeal?.SponsorDeal != null 
					&& Data.MySponsorDeal.SponsorDeal.IsExpired == false
					&& Data?.IsMaintenance == false
					&& Toolkit.IsServerTimeUtcProbablyInThePast(Data.MySponsorDeal.SponsorDeal.DealExpiryTimeUtcTicks), Data.UpdateMySponsorDeal);

			App.PeriodicRefreshService.AddJob("UpdateDailyChallenge", 5,
				async () => await CanWorkAsync()
					&& Data?.IsMaintenance == false
					&& Toolkit.IsServerTimeUtcProbablyInThePast(Data.DailyChallenge.CurrentQuestEndTimeUtcTicks), Data.UpdateDailyChallengeInfo);

			#endregion

			#region Wake every 0.8 second

			// This guard skips CanWorkAsync and depends only on the training page being open.
			App.PeriodicRefreshService.AddJob("UpdateRecentCampTrainingBenefitInfo", 0.8,
				async () => await IsOnPageSafeAsync(App.Page.SquadTabTraining), null, App.Page.SquadTabTraining.UpdateLiveNumbers);

			#endregion

			#region Wake every 10 seconds

			App.PeriodicRefreshService.AddJob("PubCleanPopIns", 10,
				async () => await CanWorkAsync(), null, App.Data.NotifyPubShouldCleanPopIns);

			#endregion

			#region Add timer-jobs

			// The pages register their own timer jobs. These calls need the service assigned in
			// InitializeAsync.
			App.Page.ClubTabStadium.AddJobUpgradePercentTimerAsync();

			App.Page.HomeTabOverview.AddJobStadiumAndScoutTimersAsync();

			App.Page.HomeTabOverview.AddManagerTeamNameRotationTimerAsync();

			App.Page.HomeTabFeats.AddWeeklyCountdownUpdateTimer();

			App.Page.HomeTabFeats.AddWeeklyUpdateHighScoreStuffDependentOnTimeTimer();

			App.Page.ClubTabAssistant.AddKeepSponsorshipTerminateButtonStateUpdatedTimer();

			#endregion Add timer-jobs
		}

		#endregion

		/// <summary>
		/// Sends each init milestone to Toolkit.Tele, so the stages of a slow or failed startup can
		/// be traced.
		/// </summary>
		private void LogInitStep(string text)
		{
			Toolkit.Tele(text);
		}
	}
}
