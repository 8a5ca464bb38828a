/*
 * Groups integer skill identifiers as compile-time constants.
 */
namespace Sidelines.Shared
{
    public static class SkillId
    {
        /// <summary>
        /// Talent is the only negative ID; the other skills run consecutively from 1 to 9.
        /// </summary>
        public const int Talent = -1;
        public const int Tackling = 1;
        public const int Passing = 2;
        public const int Dribbling = 3;
        public const int Shooting = 4;
        public const int Strength = 5;
        public const int Playmaker = 6;
        public const int Intuition = 7;
        public const int Energy = 8;
        public const int Vitality = 9;
    }
}
