/*
 * Holds fixed integer token prices as compile-time constants, so every caller shares one value per
 * action.
 */
namespace Sidelines.Shared
{
    /// <summary>
    /// Cost of Sidely tokens for common actions.
    /// </summary>
    public static class TokenCost
    {
        public const int TrainingCampAndSpaBeforeDiscount = 150;
        public const int RenamePlayer = 200;
        public const int RenameStadium = 200;
        public const int RenameTeam = 200;
        public const int RenameManager = 300;
        /// <summary>
        /// At 500 tokens, renaming the pub is the most expensive action listed here.
        /// </summary>
        public const int RenamePub = 500;

        public const int InitialCostIncreaseSquadSize = 100;

        public const int RecommendTicketPrice = 50;
    }
}
