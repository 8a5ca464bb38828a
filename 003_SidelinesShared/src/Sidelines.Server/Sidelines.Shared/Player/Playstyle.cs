/*
 * Defines five fixed playstyles, each with an offense multiplier and a passing-precision
 * multiplier, and looks one up by byte id.
 */
using System.Linq;
using System.Collections.Generic;

namespace Sidelines.Shared
{
    public class Playstyle
    {
        public byte     Id                           { get; set; }
        public string   Description                  { get; set; }
        public double   OffenseFocusMultiplier       { get; set; }
        public double   PassingPrecisionMultiplier   { get; set; }
        public static Playstyle FromId(byte id)
        {
            // An id not in AllDict, such as 0 or 9, yields Balanced, so the result is never null.
            return AllDict.TryGetValue(id, out var value) ? value : Balanced;
        }

        /// <summary>
        /// Each step from Balanced moves offense by 0.1 and passing by 0.15 the other way:
        /// Defensive gives 0.8 and 1.30, Offensive gives 1.2 and 0.70.
        /// </summary>
        public static readonly Playstyle Defensive = new Playstyle()     { Id = 1, Description = "Defensive"     , OffenseFocusMultiplier = 0.8, PassingPrecisionMultiplier = 1.30 };
        public static readonly Playstyle SemiDefensive = new Playstyle() { Id = 2, Description = "Semi defensive", OffenseFocusMultiplier = 0.9, PassingPrecisionMultiplier = 1.15 };
        public static readonly Playstyle Balanced = new Playstyle()      { Id = 3, Description = "Balanced"      , OffenseFocusMultiplier = 1.0, PassingPrecisionMultiplier = 1.00 };
        public static readonly Playstyle SemiOffensive = new Playstyle() { Id = 4, Description = "Semi offensive", OffenseFocusMultiplier = 1.1, PassingPrecisionMultiplier = 0.85 };
        public static readonly Playstyle Offensive = new Playstyle()     { Id = 5, Description = "Offensive"     , OffenseFocusMultiplier = 1.2, PassingPrecisionMultiplier = 0.70 };

        /// <summary>
        /// Static fields initialize in the order written, so All and AllDict must stay below the
        /// five instances; moved above them, All would hold nulls and ToDictionary would throw.
        /// </summary>
        public static readonly List<Playstyle> All = new List<Playstyle>() { Defensive, SemiDefensive, Balanced, SemiOffensive, Offensive };
        /// <summary>
        /// ToDictionary throws ArgumentException if two playstyles share an Id.
        /// </summary>
        public static readonly Dictionary<byte, Playstyle> AllDict = All.ToDictionary(a => a.Id, a => a);
    }
}
