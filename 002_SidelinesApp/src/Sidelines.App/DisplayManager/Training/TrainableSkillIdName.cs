/*
 * Pairs a trainable skill id with its display name.
 */
namespace Sidelines.App.DisplayManager.Training
{
    public class TrainableSkillIdName
    {
        public byte SkillId { get; set; }
        public string SkillName { get; set; }
    }
}
