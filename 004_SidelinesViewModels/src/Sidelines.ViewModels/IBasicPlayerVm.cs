/*
 * Defines read-only player data: a position, a skill array, and four role ratings and percentages,
 * with Rating computed from them.
 */
using System;

namespace Sidelines.ViewModels
{
    public interface IBasicPlayerVm
    {
        public byte PositionId { get; }
        public short[] Skills { get; }

        public short GkRating { get; }
        public short DefRating { get; }
        public short MidRating { get; }
        public short AttRating { get; }

        public byte GkPct { get; }
        public byte DefPct { get; }
        public byte MidPct { get; }
        public byte AttPct { get; }

        /// <summary>
        /// This default interface member is reachable through an IBasicPlayerVm reference and
        /// returns the largest of the four role ratings; for example, ratings of 40, 55, 70 and 62
        /// give 70.
        /// </summary>
        public short Rating => Math.Max(Math.Max(Math.Max(GkRating, DefRating), MidRating), AttRating);
    }
}
