/*
 * Exposes the stadium ticket price, both as a number and as text, and whether the club has an
 * assistant. DmStadiumPart refreshes these values on each club info change once the club has a
 * stadium and a manager.
 */
using Sidelines.ViewModels;

namespace Sidelines.App.DisplayManager.Club.Stadium
{
    public class DmTickets : DmStadiumPart
    {
        protected override void OnUpdatedStadium(ClubInfoVm clubInfo, StadiumInfoVm stadium)
        {
            TicketPrice = stadium.StadiumTicketPrice;
            // int.ToString() with no format writes the digits with no group separators.
            TicketPriceText = stadium.StadiumTicketPrice.ToString();
            // An AssistantId of zero or less counts as no assistant. HasNoAssistant is read back
            // from the property just set, so the two stay opposite.
            HasAssistant = clubInfo.AssistantId > 0;
            HasNoAssistant = !HasAssistant;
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
