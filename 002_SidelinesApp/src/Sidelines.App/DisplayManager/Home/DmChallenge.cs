/*
 * Turns the daily challenge and club info held by the shared Data source into bindable state for
 * the home screen's challenge panel. The constructor subscribes to the club-info and
 * daily-challenge change events. Each handler recomputes its own group of properties from the
 * latest Data snapshot. The two groups do not overlap, so the events can arrive in any order.
 * Cleanup removes both subscriptions, after which Data no longer reaches this instance through
 * them.
 */
using System;
using Sidelines.App.Domain;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;

namespace Sidelines.App.DisplayManager.Home
{
    public class DmChallenge : DmBase
    {
        /// <summary>
        /// Backing fields for the bindable properties below; each is written only through its
        /// property setter, so every recomputed value raises a change notification.
        /// </summary>
        private bool _shouldShowProgressInfo;
        private bool _shouldShowDeliverDailyButton;
        private bool _shouldEnableDeliverDailyButton;
        private bool _shouldShowAcceptDailyButton;
        private bool _shouldShowReadyForDelivery;
        private bool _shouldShowDeliveryDeadline;
        private string _progressInfoText;
        private string _deliveryDeadlineText;
        private bool _hasCompletedTodaysQuest;
        private string _description;
        private string _challengeName;
        private bool _shouldShowCompletionInfoNoStreak;
        private string _nextQuestCashPctBaseText;
        private string _nextQuestCashPctText;
        private string _nextQuestTokenPctText;
        private string _deliveryStreakText;
        private bool _shouldShowCompletionInfoWithStreak;
        private string _questAccumulatedTokenPctText;
        private string _questAccumulatedCashPctText;
        private string _questAccumulatedCashPctIntText;
        private bool _shouldShowNextDealConsumesAccumulations;
        private bool _hasUnlockedSponsorChallenges;
        private bool _hasNotUnlockedSponsorChallenges;
        private bool _showChallengeMustBeDeliveredInfo;

        /// <summary>
        /// No initial pull happens here: the properties stay at their defaults (false or null)
        /// until Data raises one of the two events.
        /// </summary>
        public DmChallenge()
        {
            Data.OnClubInfoChanged += DataOnOnClubInfoChanged;
            Data.OnDailyChallengeChanged += DataOnOnDailyChallengeChanged;
        }

        private void DataOnOnClubInfoChanged(object sender, EventArgs e)
        {
            OnUpdatedClubInfo();
        }

        private void DataOnOnDailyChallengeChanged(object sender, EventArgs e)
        {
            OnDailyRetrieved();
        }

        /// <summary>
        /// Detaches exactly the two handlers added in the constructor and returns this same
        /// instance as the IDisposable.
        /// </summary>
        public IDisposable Cleanup()
        {
            Data.OnClubInfoChanged -= DataOnOnClubInfoChanged;
            Data.OnDailyChallengeChanged -= DataOnOnDailyChallengeChanged;
            return this;
        }

        /// <summary>
        /// Refreshes the sponsor-challenge flags and the must-be-delivered flag from Data.ClubInfo.
        /// </summary>
        private void OnUpdatedClubInfo()
        {
            var newClubInfo = Data?.ClubInfo;

            // A null ClubInfo makes the whole expression null, which ?? true treats the same as an
            // empty manager name; in both cases the flags keep their previous values.
            if (newClubInfo?.ManagerName.IsEmpty() ?? true)
            {
                // Ensure the daily challenge is hidden completely as long as there's no registered manager name
                return;
            }

            // The two sponsor flags are always written together as opposites, so after the first
            // accepted update exactly one of them is true.
            HasUnlockedSponsorChallenges = newClubInfo.HasUnlockedSponsorChallenges;
            HasNotUnlockedSponsorChallenges = !newClubInfo.HasUnlockedSponsorChallenges;
            ShowChallengeMustBeDeliveredInfo = newClubInfo.ShowChallengeMustBeDeliveredInfo;
        }

        /// <summary>
        /// Recomputes every challenge-panel property from Data.DailyChallenge; a null challenge
        /// returns early and leaves all of them unchanged.
        /// </summary>
        private void OnDailyRetrieved()
        {
            if (Data?.DailyChallenge == null)
            {
                return;
            }

            var dailyChallenge = Data.DailyChallenge;

            // Name and description come from the shared text table keyed by QuestNumber, not from
            // the challenge object itself.
            Sidelines.Shared.Texts.DailyChallenge.ChallengeTexts.TryGetValue(dailyChallenge.QuestNumber, out var texts);

            ChallengeName = texts.Item1;
            Description = texts.Item2;

            HasCompletedTodaysQuest = dailyChallenge.HasCompletedTodaysQuest;
            // The deadline arrives as server UTC ticks and is converted to local time before
            // formatting, so the text follows the device's time zone.
            DeliveryDeadlineText = "Delivery deadline " + Toolkit.ServerUtcTicksToLocalTime(dailyChallenge.CurrentQuestEndTimeUtcTicks).ShortDateTime();
            ShouldShowDeliveryDeadline = !dailyChallenge.HasCompletedTodaysQuest;
            // Ready-for-delivery needs being on today's quest, being able to deliver and not
            // having completed it. The deliver button below shows whenever the quest is active and
            // uncompleted; only its enabled state follows CanDeliverTodaysQuest.
            ShouldShowReadyForDelivery = dailyChallenge.IsOnTodaysQuest && dailyChallenge.CanDeliverTodaysQuest && !dailyChallenge.HasCompletedTodaysQuest;
            ShouldShowAcceptDailyButton = dailyChallenge.CanAcceptTodaysQuest;
            ShouldShowDeliverDailyButton = dailyChallenge.IsOnTodaysQuest && !dailyChallenge.HasCompletedTodaysQuest;
            ShouldEnableDeliverDailyButton = dailyChallenge.CanDeliverTodaysQuest;

            bool showProgressInfo = false;

            // Only quests 3 and 6 have a counted goal, and their text is built only while delivery
            // is not yet possible. Example: quest 3 with CompletionProgress 2 gives "Progress: 2 /
            // 5 wins". Any other quest number leaves showProgressInfo false and ProgressInfoText
            // unchanged.
            if (!dailyChallenge.CanDeliverTodaysQuest)
            {
                if (dailyChallenge.QuestNumber == 3)
                {
                    ProgressInfoText = $"Progress: { dailyChallenge.CompletionProgress } / 5 wins";
                    showProgressInfo = true;
                }
                else if (dailyChallenge.QuestNumber == 6)
                {
                    ProgressInfoText = $"Progress: { dailyChallenge.CompletionProgress } / 3 flawless victories";
                    showProgressInfo = true;
                }
            }

            // Progress shows only on an active, not yet deliverable and uncompleted quest 3 or 6.
            // Once CanDeliverTodaysQuest turns true, this goes false and
            // ShouldShowReadyForDelivery goes true instead.
            ShouldShowProgressInfo = dailyChallenge.IsOnTodaysQuest && !dailyChallenge.CanDeliverTodaysQuest && !dailyChallenge.HasCompletedTodaysQuest && showProgressInfo;

            // Accumulations count only above 0.1 percent, so exactly 0.1 hides the notice. The
            // exact text keeps the decimals while the Int variant floors them: 2.75 gives "+2.75%"
            // and "+2%".
            ShouldShowNextDealConsumesAccumulations = dailyChallenge.QuestAccumulatedCashPct > 0.1;
            QuestAccumulatedCashPctText = $"+{dailyChallenge.QuestAccumulatedCashPct}%";
            QuestAccumulatedCashPctIntText = $"+{Math.Floor(dailyChallenge.QuestAccumulatedCashPct).ToInt()}%";
            QuestAccumulatedTokenPctText = $"+{dailyChallenge.QuestAccumulatedTokenPct}%";

            // For whole-number streaks the two completion-info flags are complementary. A streak
            // of 0 shows the no-streak variant. A streak of 3 shows the streak variant with "x3".
            ShouldShowCompletionInfoWithStreak = dailyChallenge.DeliveryStreak > 0;
            ShouldShowCompletionInfoNoStreak = dailyChallenge.DeliveryStreak < 1;

            DeliveryStreakText = $"x{dailyChallenge.DeliveryStreak}";
            NextQuestTokenPctText = $"+{dailyChallenge.NextQuestTokenPct}%";
            // The headline cash text combines base and streak bonus, while
            // NextQuestCashPctBaseText below carries the base alone.
            NextQuestCashPctText = $"+{dailyChallenge.NextQuestCashPctBase + dailyChallenge.NextQuestCashPctStreakBonus}%";
            NextQuestCashPctBaseText = $"+{dailyChallenge.NextQuestCashPctBase}%";
        }

        public bool ShouldShowProgressInfo
        {
            get => _shouldShowProgressInfo;
            set => SetProperty(ref _shouldShowProgressInfo, value, nameof(ShouldShowProgressInfo));
        }

        public bool ShouldShowDeliverDailyButton
        {
            get => _shouldShowDeliverDailyButton;
            set => SetProperty(ref _shouldShowDeliverDailyButton, value, nameof(ShouldShowDeliverDailyButton));
        }

        public bool ShouldEnableDeliverDailyButton
        {
            get => _shouldEnableDeliverDailyButton;
            set => SetProperty(ref _shouldEnableDeliverDailyButton, value, nameof(ShouldEnableDeliverDailyButton));
        }

        public bool ShouldShowAcceptDailyButton
        {
            get => _shouldShowAcceptDailyButton;
            set => SetProperty(ref _shouldShowAcceptDailyButton, value, nameof(ShouldShowAcceptDailyButton));
        }

        public bool ShouldShowReadyForDelivery
        {
            get => _shouldShowReadyForDelivery;
            set => SetProperty(ref _shouldShowReadyForDelivery, value, nameof(ShouldShowReadyForDelivery));
        }

        public bool ShouldShowDeliveryDeadline
        {
            get => _shouldShowDeliveryDeadline;
            set => SetProperty(ref _shouldShowDeliveryDeadline, value, nameof(ShouldShowDeliveryDeadline));
        }

        public string ProgressInfoText
        {
            get => _progressInfoText;
            set => SetProperty(ref _progressInfoText, value, nameof(ProgressInfoText));
        }

        public string DeliveryDeadlineText
        {
            get => _deliveryDeadlineText;
            set => SetProperty(ref _deliveryDeadlineText, value, nameof(DeliveryDeadlineText));
        }

        public bool HasCompletedTodaysQuest
        {
            get => _hasCompletedTodaysQuest;
            set => SetProperty(ref _hasCompletedTodaysQuest, value, nameof(HasCompletedTodaysQuest));
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value, nameof(Description));
        }

        public string ChallengeName
        {
            get => _challengeName;
            set => SetProperty(ref _challengeName, value, nameof(ChallengeName));
        }

        public bool ShouldShowCompletionInfoNoStreak
        {
            get => _shouldShowCompletionInfoNoStreak;
            set => SetProperty(ref _shouldShowCompletionInfoNoStreak, value, nameof(ShouldShowCompletionInfoNoStreak));
        }

        public string NextQuestCashPctBaseText
        {
            get => _nextQuestCashPctBaseText;
            set => SetProperty(ref _nextQuestCashPctBaseText, value, nameof(NextQuestCashPctBaseText));
        }

        public string NextQuestCashPctText
        {
            get => _nextQuestCashPctText;
            set => SetProperty(ref _nextQuestCashPctText, value, nameof(NextQuestCashPctText));
        }

        public string NextQuestTokenPctText
        {
            get => _nextQuestTokenPctText;
            set => SetProperty(ref _nextQuestTokenPctText, value, nameof(NextQuestTokenPctText));
        }

        public string DeliveryStreakText
        {
            get => _deliveryStreakText;
            set => SetProperty(ref _deliveryStreakText, value, nameof(DeliveryStreakText));
        }

        public bool ShouldShowCompletionInfoWithStreak
        {
            get => _shouldShowCompletionInfoWithStreak;
            set => SetProperty(ref _shouldShowCompletionInfoWithStreak, value, nameof(ShouldShowCompletionInfoWithStreak));
        }

        public string QuestAccumulatedTokenPctText
        {
            get => _questAccumulatedTokenPctText;
            set => SetProperty(ref _questAccumulatedTokenPctText, value, nameof(QuestAccumulatedTokenPctText));
        }

        public string QuestAccumulatedCashPctText
        {
            get => _questAccumulatedCashPctText;
            set => SetProperty(ref _questAccumulatedCashPctText, value, nameof(QuestAccumulatedCashPctText));
        }

        public string QuestAccumulatedCashPctIntText
        {
            get => _questAccumulatedCashPctIntText;
            set => SetProperty(ref _questAccumulatedCashPctIntText, value, nameof(QuestAccumulatedCashPctIntText));
        }

        public bool ShouldShowNextDealConsumesAccumulations
        {
            get => _shouldShowNextDealConsumesAccumulations;
            set => SetProperty(ref _shouldShowNextDealConsumesAccumulations, value, nameof(ShouldShowNextDealConsumesAccumulations));
        }

        public bool HasUnlockedSponsorChallenges
        {
            get => _hasUnlockedSponsorChallenges;
            set => SetProperty(ref _hasUnlockedSponsorChallenges, value, nameof(HasUnlockedSponsorChallenges));
        }

        public bool HasNotUnlockedSponsorChallenges
        {
            get => _hasNotUnlockedSponsorChallenges;
            set => SetProperty(ref _hasNotUnlockedSponsorChallenges, value, nameof(HasNotUnlockedSponsorChallenges));
        }

        public bool ShowChallengeMustBeDeliveredInfo
        {
            get => _showChallengeMustBeDeliveredInfo;
            set => SetProperty(ref _showChallengeMustBeDeliveredInfo, value, nameof(ShowChallengeMustBeDeliveredInfo));
        }
    }
}
