/*
 * Keeps the latest club info from Data, together with the values derived from it, as
 * change-notifying properties: names, raw and spendable cash, tokens, premium state and the
 * banner. The constructor subscribes to Data.OnClubInfoChanged, and each event rebuilds every
 * property under a lock, finishing by setting IsClubInfoRetrieved. Other display managers reach
 * the club info object through DmBase.ClubInfo, which reads ClubInfoObj from here.
 */
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;

namespace Sidelines.App.DisplayManager.Global
{
    /// <summary>
    /// Holds the current ClubInfo, and the values derived from it, as properties
    /// for the pages binding to them.
    /// </summary>
    public class DmClubInfo : DmBase
    {
        /// <summary>
        /// Change events can overlap, and this lock makes one rebuild finish all its property
        /// writes before another starts.
        /// </summary>
        private readonly object _lock = new object();

        private ClubInfoVm _clubInfoObj;
        private bool _isClubInfoRetrieved;
        private string _managerName;
        private string _teamName;
        private string _stadiumName;
        private long _rawCash;
        private long _availableCash;
        private string _availableCashText;
        private int _numTokens;
        private string _numTokensText;
        private bool _hasPremium;
        private bool _shouldShowPremiumContent;
        private bool _shouldShowBanner;
        private string _bannerText;

        public DmClubInfo()
        {
            Data.OnClubInfoChanged += (sender, args) =>
            {
                OnClubInfoChanged();
            };
        }

        private void OnClubInfoChanged()
        {
            lock (_lock)
            {
                var ci = Data?.ClubInfo;
                // With no club info the event is ignored, and every property, IsClubInfoRetrieved
                // included, keeps its last value.
                if (ci == null)
                {
                    return;
                }

                ClubInfoObj = ci;

                ManagerName = ci.ManagerName;
                TeamName = ci.TeamName;
                // A club with no stadium gets a null StadiumName rather than an exception.
                StadiumName = ci.Stadium?.StadiumName;

                // Cash reserved for wages is not available for spending
                RawCash = ci.CashRaw;
                // For example, cash of 1,000,000 with total wages of 50,000 and 4 reserved wages
                // gives 1,000,000 − 200,000 = 800,000. Nothing clamps the result, so it goes
                // negative when the reserved wages exceed the cash.
                AvailableCash = ci.CashRaw - ci.TotalWages * ci.NumReservedWages;
                AvailableCashText = AvailableCash.NiceNumber();

                NumTokens = ci.NumTokens;
                NumTokensText = NumTokens.NiceNumber();

                // The toolkit compares the premium expiry ticks against server time to decide
                // whether premium is still active.
                HasPremium = Toolkit.IsServerTimeUtcProbablyInTheFuture(ci.IsPremiumUntilUtcTicks, 5);
                // Premium content shows for premium clubs and also for any club that has played at
                // least one game.
                ShouldShowPremiumContent = HasPremium || ci.NumGamesPlayed > 0;

                BannerText = ci.BannerText;
                // The banner is shown only when IsNotEmpty accepts its text.
                ShouldShowBanner = ci.BannerText.IsNotEmpty();

                // Set last, so the first time this becomes true every other property already holds
                // values from club info.
                IsClubInfoRetrieved = true;
            }
        }

        #region PROPERTIES

        /// <summary>
        /// Every setter here is private, so only OnClubInfoChanged writes these properties.
        /// </summary>
        public ClubInfoVm ClubInfoObj
        {
            get => _clubInfoObj;
            private set => SetProperty(ref _clubInfoObj, value);
        }

        public bool IsClubInfoRetrieved
        {
            get => _isClubInfoRetrieved;
            private set => SetProperty(ref _isClubInfoRetrieved, value);
        }

        public string ManagerName
        {
            get => _managerName;
            private set => SetProperty(ref _managerName, value);
        }

        public string TeamName
        {
            get => _teamName;
            private set => SetProperty(ref _teamName, value);
        }

        public string StadiumName
        {
            get => _stadiumName;
            private set => SetProperty(ref _stadiumName, value);
        }

        public long RawCash
        {
            get => _rawCash;
            private set => SetProperty(ref _rawCash, value);
        }

        public long AvailableCash
        {
            get => _availableCash;
            private set => SetProperty(ref _availableCash, value);
        }

        public string AvailableCashText
        {
            get => _availableCashText;
            private set => SetProperty(ref _availableCashText, value);
        }

        public int NumTokens
        {
            get => _numTokens;
            private set => SetProperty(ref _numTokens, value);
        }

        public string NumTokensText
        {
            get => _numTokensText;
            private set => SetProperty(ref _numTokensText, value);
        }

        public bool HasPremium
        {
            get => _hasPremium;
            private set => SetProperty(ref _hasPremium, value);
        }

        public bool ShouldShowPremiumContent
        {
            get => _shouldShowPremiumContent;
            private set => SetProperty(ref _shouldShowPremiumContent, value);
        }

        public bool ShouldShowBanner
        {
            get => _shouldShowBanner;
            private set => SetProperty(ref _shouldShowBanner, value);
        }

        public string BannerText
        {
            get => _bannerText;
            private set => SetProperty(ref _bannerText, value);
        }

        #endregion
    }
}
