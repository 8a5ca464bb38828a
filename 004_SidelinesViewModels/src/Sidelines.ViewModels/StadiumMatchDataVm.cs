/*
 * Stadium figures for one match. Ticket income appears twice, as an int under "c" and a long under
 * "c2", and the two are separate fields that are not kept in sync here.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class StadiumMatchDataVm
    {
	    [JsonProperty("a")]
	    public int Attendance { get; set; }
	    
	    [JsonProperty("b")]
	    public short TicketPrice { get; set; }
	    
	    [JsonProperty("c")]
	    public int TicketIncomeInt { get; set; }
	    
	    [JsonProperty("c2")]
	    public long TicketIncomeLong { get; set; }
	    
	    [JsonProperty("d")]
	    public int BeerExpenses { get; set; }
	    
	    [JsonProperty("f")]
	    public string StadiumName { get; set; }
    }
}
