/*
 * Compares the TokenCost constants with FormulaService. Equal tick arguments with a false flag
 * give a zero discount plus the pre-discount camp cost, and raising a 20-of-20 squad costs the
 * initial increase cost.
 */
using Sidelines.Shared;
using Xunit;

namespace Sidelines.Tests
{
    public class SharedTokenCostTests
    {
        [Fact]
        public void TokenCost_MatchesTheFormulasThatCharge()
        {
            var sameDay = new System.DateTime(2024, 3, 10, 0, 0, 0, System.DateTimeKind.Utc).Ticks;
            Assert.Equal((0, TokenCost.TrainingCampAndSpaBeforeDiscount), FormulaService.GetCampSpaDiscountAndTokenCost(sameDay, false, sameDay));
            Assert.Equal(TokenCost.InitialCostIncreaseSquadSize, FormulaService.CostOfIncreasingMaxNumPlayersInSquad(20, 20));
        }
    }
}
