using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;

namespace Sidelines.App.DisplayManager.Club.Stadium
{
    public class DmTickets : DmBase
    {
        private readonly object _lock = new object();

        public DmTickets()
        {
            Data.OnClubInfoChanged += (sender, args) => OnUpdatedClubInfo();
        }

        void OnUpdatedClubInfo()
        {
            lock (_lock)
            {
                var clubInfo = Data?.ClubInfo;
                var stadium = clubInfo?.Stadium;

                if (stadium == null || clubInfo.ManagerName.IsEmpty())
                    return;

                TicketPrice = stadium.StadiumTicketPrice;
                TicketPriceText = stadium.StadiumTicketPrice.ToString();
                HasAssistant = clubInfo.AssistantId > 0;
                HasNoAssistant = !HasAssistant;
            }
        }

        private int _ticketPrice;
        public int TicketPrice
        {
            get => _ticketPrice;
            set => SetProperty(ref _ticketPrice, value);
        }

        private string _ticketPriceText;
        public string TicketPriceText
        {
            get => _ticketPriceText;
            set => SetProperty(ref _ticketPriceText, value);
        }

        private bool _hasAssistant;
        public bool HasAssistant
        {
            get => _hasAssistant;
            set => SetProperty(ref _hasAssistant, value);
        }

        private bool _hasNoAssistant;
        public bool HasNoAssistant
        {
            get => _hasNoAssistant;
            set => SetProperty(ref _hasNoAssistant, value);
        }
    }
}
