/*
 * Groups merit definitions into a series that carries a title, descriptions and flags for display
 * and claiming. MeritSeriesRequirement links a definition to another series by that series' id and
 * a minimum progress. The MeritExtensions helpers set these fields by chained calls.
 */
using System.Collections.Generic;

namespace Sidelines.Shared
{
    public class MeritSeries
    {
        public int                              SeriesId                     { get; set; }
        public string                           Title                        { get; set; }
        public string                           SingularDescription          { get; set; }
        public string                           Description                  { get; set; }
        public bool                             IsLowerProgressBetter        { get; set; }
        public bool                             HasNoProgress                { get; set; }
        public bool                             IsDisabled                   { get; set; }
        public bool                             IsRepeatable                 { get; set; }
        public bool                             IsTournamentInviteProgress   { get; set; }
        public bool                             IsFirstOrderOfBusiness       { get; set; }
        /// <summary>
        /// The byte defaults to 0 when HideAboveDivision is never called.
        /// </summary>
        public byte                             HideAboveDivision            { get; set; }
        /// <summary>
        /// Holds a MeritDefinition Id, not a SeriesId; OnlyShowWhenCompletedSeries copies the Id of
        /// the other series' last definition.
        /// </summary>
        public int                              OnlyShowWhenCompletedMeritId { get; set; }
        public bool                             DisableDivisionRewardBoost   { get; set; }
        public short                            MinAppVersionToClaim         { get; set; }
        /// <summary>
        /// Index-based helpers such as WillUnlockSponsorship address this list by zero-based
        /// position, so the order of definitions fixes which one a meritIdx means.
        /// </summary>
        public List<MeritDefinition>            MeritDefinitions             { get; } = new List<MeritDefinition>();

    }

    public class MeritSeriesRequirement
    {
        public int SeriesId { get; }
        public int MinimumProgress { get; }

        /// <summary>
        /// The series id is copied when the requirement is built, so later changes to
        /// series.SeriesId are not seen here, and a null series throws NullReferenceException.
        /// </summary>
        public MeritSeriesRequirement(MeritSeries series, int minimumProgress)
        {
            this.SeriesId = series.SeriesId;
            this.MinimumProgress = minimumProgress;
        }
    }

    
}
