/*
 * Reports how many skill levels a training session gained.
 */
namespace Sidelines.ViewModels
{
    public class TrainingSessionResultVm : BasicResponseVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public int NumSkillLevelsGained { get; set; }
    }
}
