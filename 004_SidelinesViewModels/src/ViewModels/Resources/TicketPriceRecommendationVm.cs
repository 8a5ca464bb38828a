/*
 * Returns one recommended ticket price, a short, with the base response fields.
 */
namespace Sidelines.ViewModels
{
    public class TicketPriceRecommendationVm : BasicResponseVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public short TicketPrice { get; set; }
    }
}
