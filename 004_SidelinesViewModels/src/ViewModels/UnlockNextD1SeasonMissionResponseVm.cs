/*
 * Reports whether unlocking the mission also completed it at once.
 */
namespace Sidelines.ViewModels
{
    public class UnlockNextD1SeasonMissionResponseVm : BasicResponseVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public bool WasUnlockedMissionInstaCompleted { get; set; }
    }
}
