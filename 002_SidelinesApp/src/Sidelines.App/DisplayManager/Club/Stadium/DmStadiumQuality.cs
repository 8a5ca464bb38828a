/*
 * Works out the values shown for a stadium quality upgrade: whether quality upgrades are unlocked,
 * what the next level costs in cash and in tokens, and the demand multiplier now and after the
 * upgrade. DmStadiumPart calls OnUpdatedStadium under its lock on each club info change, but only
 * once the club has a stadium and a manager name. Every figure comes from FormulaService, using
 * the stadium's capacity and quality.
 */
using Sidelines.App.Extensions;
using Sidelines.Shared;
using Sidelines.ViewModels;

namespace Sidelines.App.DisplayManager.Club.Stadium
{
    public class DmStadiumQuality : DmStadiumPart
    {
        protected override void OnUpdatedStadium(ClubInfoVm clubInfo, StadiumInfoVm stadium)
        {
            // The two flags are set together on every update, so after each update they hold
            // opposite values.
            HasUnlockedQualityUpgrades = clubInfo.HasUnlockedStadiumQualityUpgrades;
            HasNotUnlockedQualityUpgrades = !clubInfo.HasUnlockedStadiumQualityUpgrades;

            // The cost depends on both capacity and current quality. The raw amounts are kept for
            // checks, and the texts are made through ShortNum for cash and NiceNumber for tokens.
            var (cashCost, tokenCost) = FormulaService.GetCashAndTokenCostForStadiumQualityUpgrade(stadium.StadiumCapacity, stadium.StadiumQuality);
            CashCost = cashCost;
            TokenCost = tokenCost;
            CashCostAmountText = cashCost.ShortNum();
            TokenCostAmountText = tokenCost.NiceNumber();

            // The same formula is applied at the current quality and at quality + 1 to give the
            // before and after multipliers.
            CurrentDemandText = GetDemandText(stadium.StadiumQuality);
            UpgradedDemandText = GetDemandText(stadium.StadiumQuality + 1);
        }

        private static string GetDemandText(int qualityLevel)
        {
            // N2 keeps two decimals. For example, a multiplier of 1.25 gives "x1.25" in a culture
            // that uses a dot as the decimal separator.
            return "x" + FormulaService.GetStadiumQualityDemandMpAtQualityLevel(qualityLevel).ToString("N2");
        }

        /// <summary>
        /// CashCost and TokenCost keep the numbers beside their display texts.
        /// </summary>
        private long _cashCost;
        public long CashCost
        {
            get => _cashCost;
            set => SetProperty(ref _cashCost, value);
        }

        private int _tokenCost;
        public int TokenCost
        {
            get => _tokenCost;
            set => SetProperty(ref _tokenCost, value);
        }

        private string _cashCostAmountText;
        public string CashCostAmountText
        {
            get => _cashCostAmountText;
            set => SetProperty(ref _cashCostAmountText, value);
        }

        private string _tokenCostAmountText;
        public string TokenCostAmountText
        {
            get => _tokenCostAmountText;
            set => SetProperty(ref _tokenCostAmountText, value);
        }

        private string _currentDemandText;
        public string CurrentDemandText
        {
            get => _currentDemandText;
            set => SetProperty(ref _currentDemandText, value);
        }

        private string _upgradedDemandText;
        public string UpgradedDemandText
        {
            get => _upgradedDemandText;
            set => SetProperty(ref _upgradedDemandText, value);
        }

        private bool _hasUnlockedQualityUpgrades;
        public bool HasUnlockedQualityUpgrades
        {
            get => _hasUnlockedQualityUpgrades;
            set => SetProperty(ref _hasUnlockedQualityUpgrades, value);
        }

        private bool _hasNotUnlockedQualityUpgrades;
        public bool HasNotUnlockedQualityUpgrades
        {
            get => _hasNotUnlockedQualityUpgrades;
            set => SetProperty(ref _hasNotUnlockedQualityUpgrades, value);
        }
    }
}
