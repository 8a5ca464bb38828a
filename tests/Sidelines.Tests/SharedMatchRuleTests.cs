using Sidelines.Shared;
using Xunit;

namespace Sidelines.Tests
{
    /// <summary>
    /// Valid rule ids are 1 to 12, each with its own parameter layout. Minute 0 is accepted only by
    /// the ahead/behind rules. Parameters are bytes, so negative values cannot reach the validator.
    /// </summary>
    public class SharedMatchRuleTests
    {
        // Parameters in the order the tactics page sets them (goals first for the "ahead/behind" rules).
        [Theory]
        // substitute in minute / when draw: shirt out 1-11, shirt in 12-18, minute 1-120
        [InlineData(true, 1, new byte[] { 1, 12, 1 })]
        [InlineData(true, 4, new byte[] { 11, 18, 120 })]
        [InlineData(false, 1, new byte[] { 0, 12, 10 })]
        [InlineData(false, 1, new byte[] { 12, 13, 10 })]
        [InlineData(false, 1, new byte[] { 1, 11, 10 })]
        [InlineData(false, 4, new byte[] { 1, 19, 10 })]
        [InlineData(false, 1, new byte[] { 1, 12, 0 })]
        [InlineData(false, 4, new byte[] { 1, 12, 121 })]
        // substitute when ahead / behind: goals 1-10, minute 0 (any time) to 120
        [InlineData(true, 2, new byte[] { 1, 1, 12, 0 })]
        [InlineData(true, 3, new byte[] { 10, 11, 18, 120 })]
        [InlineData(false, 2, new byte[] { 0, 1, 12, 10 })]
        [InlineData(false, 3, new byte[] { 11, 1, 12, 10 })]
        [InlineData(false, 3, new byte[] { 1, 1, 12, 121 })]
        // playstyle in minute / when draw: def/mid/att playstyle 1-5, minute 1-120
        [InlineData(true, 5, new byte[] { 1, 3, 5, 1 })]
        [InlineData(true, 8, new byte[] { 5, 5, 5, 120 })]
        [InlineData(false, 5, new byte[] { 0, 3, 3, 10 })]
        [InlineData(false, 8, new byte[] { 3, 3, 6, 10 })]
        [InlineData(false, 5, new byte[] { 3, 3, 3, 0 })]
        // playstyle when ahead / behind: goals 1-10, playstyles, minute 0-120
        [InlineData(true, 6, new byte[] { 1, 1, 2, 3, 0 })]
        [InlineData(true, 7, new byte[] { 10, 5, 4, 3, 120 })]
        [InlineData(false, 6, new byte[] { 0, 3, 3, 3, 10 })]
        [InlineData(false, 7, new byte[] { 1, 3, 6, 3, 10 })]
        [InlineData(false, 6, new byte[] { 1, 3, 3, 3, 121 })]
        // formation in minute / when draw: formation 1-7, minute 1-120
        [InlineData(true, 9, new byte[] { 1, 1 })]
        [InlineData(true, 12, new byte[] { 7, 120 })]
        [InlineData(false, 9, new byte[] { 0, 10 })]
        [InlineData(false, 12, new byte[] { 8, 10 })]
        [InlineData(false, 9, new byte[] { 1, 0 })]
        [InlineData(false, 12, new byte[] { 1, 121 })]
        // formation when ahead / behind: goals, formation, minute 0-120
        [InlineData(true, 10, new byte[] { 1, 1, 0 })]
        [InlineData(true, 11, new byte[] { 3, 7, 120 })]
        [InlineData(false, 10, new byte[] { 0, 1, 10 })]
        [InlineData(false, 11, new byte[] { 1, 0, 10 })]
        [InlineData(false, 11, new byte[] { 1, 1, 121 })]
        [InlineData(true, 10, new byte[] { 10, 7, 0 })]
        [InlineData(false, 11, new byte[] { 1, 8, 10 })]
        // unknown rule ids
        [InlineData(false, 0, new byte[] { 1, 12, 1 })]
        [InlineData(false, 13, new byte[] { 1, 1, 1, 1, 1, 1 })]
        public void Validate_AcceptsOnlyParametersInRange(bool expected, int ruleId, byte[] parameters)
        {
            // Ids 0 and 13 must be rejected whatever parameters follow.
            Assert.Equal(expected, MatchRuleValidator.Validate(ruleId, parameters));
        }
    }
}
