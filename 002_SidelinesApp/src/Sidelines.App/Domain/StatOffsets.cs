/*
 * Six integer counts: games, goals, assists, shots conceded, shots stopped and clean sheets, each
 * defaulting to zero.
 */
namespace Sidelines.App.Domain
{
    public class StatOffsets
    {
        public int NumGames { get; set; }
        public int NumGoals { get; set; }
        public int NumAssists { get; set; }
        public int NumShotsConceded { get; set; }
        public int NumShotsStopped { get; set; }
        public int NumCleanSheets { get; set; }
    }
}
