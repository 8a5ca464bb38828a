/*
 * Turns the club's health club level into display text and flags for a health club screen. Nothing
 * is computed at construction: the constructor only subscribes to club info changes, and every
 * property stays at its default until the first change event arrives with a non-empty manager
 * name. Each refresh reads the current level, asks FormulaService for the upgrade costs and for
 * the training cooldowns at this level and the next, and formats them. Every property is written
 * through SetProperty, so bound views receive a change notification for each value that changed.
 */
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.Shared;
using System;

namespace Sidelines.App.DisplayManager.Training
{
    public class DmHealthClub : DmBase
    {
        #region Members

        private string _upgradeButtonText;
        private string _upgradeCashCostText;
        private string _upgradeTokenCostString;
        private string _cooldownAfterUpgradeTimeString;
        private string _currentCooldownTimeString;
        private string _upgradeTitle;
        /// <summary>
        /// Set together with HealthClubIsNotMaxLevel from the same level check, so the two always
        /// hold opposite values.
        /// </summary>
        private bool _isHealthClubMaxLevel;
        private bool _healthClubIsNotMaxLevel;
        private string _healthClubTitle;
        private string _totalCooldownReductionTimeString;
        /// <summary>
        /// Set together with HasNoHealthClub from the same level, so the two are always opposite.
        /// </summary>
        private bool _hasHealthClub;
        private bool _hasNoHealthClub;
        private string _aboutHealthClubText;

        #endregion

        #region Public properties
        
        public string UpgradeButtonText { get => _upgradeButtonText; set => SetProperty(ref _upgradeButtonText, value); }
        public string UpgradeCashCostText { get => _upgradeCashCostText; set => SetProperty(ref _upgradeCashCostText, value); }
        public string UpgradeTokenCostString { get => _upgradeTokenCostString; set => SetProperty(ref _upgradeTokenCostString, value); }
        public string CooldownAfterUpgradeTimeString { get => _cooldownAfterUpgradeTimeString; set => SetProperty(ref _cooldownAfterUpgradeTimeString, value); }
        public string CurrentCooldownTimeString { get => _currentCooldownTimeString; set => SetProperty(ref _currentCooldownTimeString, value); }
        public string UpgradeTitle { get => _upgradeTitle; set => SetProperty(ref _upgradeTitle, value); }
        public bool IsHealthClubMaxLevel { get => _isHealthClubMaxLevel; set => SetProperty(ref _isHealthClubMaxLevel, value); }
        public bool HealthClubIsNotMaxLevel { get => _healthClubIsNotMaxLevel; set => SetProperty(ref _healthClubIsNotMaxLevel, value); }
        public string HealthClubTitle { get => _healthClubTitle; set => SetProperty(ref _healthClubTitle, value); }
        public string TotalCooldownReductionTimeString { get => _totalCooldownReductionTimeString; set => SetProperty(ref _totalCooldownReductionTimeString, value); }
        public bool HasHealthClub { get => _hasHealthClub; set => SetProperty(ref _hasHealthClub, value); }
        public bool HasNoHealthClub { get => _hasNoHealthClub; set => SetProperty(ref _hasNoHealthClub, value); }
        public string AboutHealthClubText { get => _aboutHealthClubText; set => SetProperty(ref _aboutHealthClubText, value); }

        #endregion

        #region Constructor

        public DmHealthClub()
        {
            // The handler does a full recompute on every club info change.
            Data.OnClubInfoChanged += (sender, args) =>
            {
                OnClubInfoChanged();
            };
        }

        #endregion

        #region Private & Internal methods

        private void OnClubInfoChanged()
        {
            // A null Data, ClubInfo or ManagerName, or a name that IsEmpty reports as empty, skips
            // the whole refresh and leaves every property as it was.
            var hasManagerName = Data?.ClubInfo?.ManagerName != null;
            if (!hasManagerName || Data.ClubInfo.ManagerName.IsEmpty())
                return;
            var clubInfo = Data.ClubInfo;

            // Level 0 or below counts as having no club, so it selects the "a" / "Establish"
            // wording below.
            HasHealthClub = clubInfo.HealthClubLevel > 0;
            HasNoHealthClub = clubInfo.HealthClubLevel < 1;
            
            AboutHealthClubText = $"Access to {(HasHealthClub ? "the" : "a")} health club reduces post-training restitution time craving, enabling a more aggressive training schedule.";
            HealthClubTitle = $"Lvl {clubInfo.HealthClubLevel} Club";
            // Costs are looked up for the current level, so they are the price of going from this
            // level to the next.
            var (cashCost, tokenCost) = FormulaService.GetHealthClubUpgradeCashCostTokenCost(clubInfo.HealthClubLevel);
            var cooldown = FormulaService.GetTrainingCooldown(clubInfo.HealthClubLevel);
            // The cooldown is in minutes and is added to the current time so TimeSinceOrTo can
            // format it as a duration.
            CurrentCooldownTimeString = DateTime.Now.AddMinutes(cooldown).TimeSinceOrTo(true, true);
            var nextCooldown = FormulaService.GetTrainingCooldown(clubInfo.HealthClubLevel + 1);
            CooldownAfterUpgradeTimeString = DateTime.Now.AddMinutes(nextCooldown).TimeSinceOrTo(true, true);
            // The reduction is measured against 420 minutes. For example, a cooldown of 300 gives
            // 120 minutes, which is formatted the same way as the cooldowns above.
            var totalReduction = 420 - cooldown;
            TotalCooldownReductionTimeString = DateTime.Now.AddMinutes(totalReduction).TimeSinceOrTo(true, true);
            UpgradeTitle = (HasHealthClub ? "Upgrade" : "Establishment") + " benefit";
            UpgradeButtonText = (HasHealthClub ? "Upgrade" : "Establish");
            // Level 40 and above counts as max level. Both flags are set from the same threshold.
            IsHealthClubMaxLevel = clubInfo.HealthClubLevel >= 40;
            HealthClubIsNotMaxLevel = clubInfo.HealthClubLevel < 40;
            // The cash cost uses ShortNum formatting and the token cost uses NiceNumber.
            UpgradeCashCostText = cashCost.ShortNum();
            UpgradeTokenCostString = tokenCost.NiceNumber();
        }

        #endregion
    }
}
