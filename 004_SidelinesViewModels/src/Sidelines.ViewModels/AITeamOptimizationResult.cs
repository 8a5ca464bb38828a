/*
 * Reports an optimization result: the base response fields plus one integer lineup energy.
 */
namespace Sidelines.ViewModels
{
    public class AITeamOptimizationResult : BasicResponseVm
    {
        public int LineUpEnergy { get; set; }
    }
}
