/*
 * Maps a metal rank id to its description under keys a and b.
 */
namespace Sidelines.ViewModels.InitData
{
    public class ManagerMetalRankVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public int Id { get; set; }

        [Newtonsoft.Json.JsonProperty("b")]
        public string Description { get; set; }
    }
}
