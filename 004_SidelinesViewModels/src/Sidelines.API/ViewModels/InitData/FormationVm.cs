/*
 * Defines one formation by id and name and the number of goalkeepers, defenders, midfielders and
 * attackers it fields. Json.NET writes each property under a one-letter key, so the keys must stay
 * unique in the class and match what the client reads.
 */
namespace Sidelines.ViewModels.InitData
{
    public class FormationVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public int Id { get; set; }

        [Newtonsoft.Json.JsonProperty("b")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("c")]
        public int NumGoalkeepers { get; set; }

        [Newtonsoft.Json.JsonProperty("d")]
        public int NumDefenders { get; set; }

        [Newtonsoft.Json.JsonProperty("e")]
        public int NumMidfielders { get; set; }

        [Newtonsoft.Json.JsonProperty("f")]
        public int NumAttackers { get; set; }
    }
}
