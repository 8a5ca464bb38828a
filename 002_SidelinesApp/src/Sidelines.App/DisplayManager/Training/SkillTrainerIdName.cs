/*
 * Pairs a trainer id with its display name.
 */
namespace Sidelines.App.DisplayManager.Training
{
    public class SkillTrainerIdName
    {
        public short TrainerId { get; set; }
        public string TrainerName { get; set; }
    }
}
