/*
 * Holds one day's match totals: wins, draws, losses, and goals scored and conceded, keyed by a
 * DateTime.
 */
using System;

namespace Sidelines.App.Domain
{
    public class DailyMatchStats
    {
        public DateTime Date { get; set; }
        public int NumWins { get; set; }
        public int NumDraws { get; set; }
        public int NumLosses { get; set; }
        public int NumGoalsFor { get; set; }
        public int NumGoalsAgainst { get; set; }
    }
}
