/*
 * Sums up one match from the owner's side: opponent name, home and away scores, and when the
 * result turns public.
 */
namespace Sidelines.ViewModels
{
    public class TinyMatchResultVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public int IsOwnerHome { get; set; }

        [Newtonsoft.Json.JsonProperty("b")]
        public string OpponentTeamName { get; set; }

        /// <summary>
        /// Scores are kept by home and away side, not by owner and opponent, so the owner's own
        /// score depends on IsOwnerHome.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("c")]
        public int HomeScore { get; set; }

        [Newtonsoft.Json.JsonProperty("d")]
        public int AwayScore { get; set; }

        [Newtonsoft.Json.JsonProperty("e")]
        public long IsPublicAfterUtcTicks { get; set; }
    }
}
