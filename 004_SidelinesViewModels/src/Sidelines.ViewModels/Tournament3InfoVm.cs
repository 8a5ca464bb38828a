/*
 * Answers a tournament query with the shared tournament info, one group, one playoff branch and
 * whether the caller has joined. The three nested parts are nullable, so a reader must check each
 * before use.
 */
namespace Sidelines.ViewModels
{
    public class Tournament3InfoVm : BasicResponseVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public Tournament3SharedInfoVm? SharedInfo { get; set; }

        [Newtonsoft.Json.JsonProperty("b")]
        public Tournament3GroupVm? GroupVm { get; set; }

        [Newtonsoft.Json.JsonProperty("c")]
        public Tournament3PlayoffsBranchVm? PlayoffsBranchVm { get; set; }

        [Newtonsoft.Json.JsonProperty("d")]
        public bool HasJoined { get; set; }
    }
}
