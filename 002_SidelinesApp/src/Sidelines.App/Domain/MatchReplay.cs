/*
 * Pairs a match result view model with its MatchId, which is copied once at construction; a null
 * view model throws there.
 */
using Sidelines.ViewModels;
using System;

namespace Sidelines.App.Domain
{
    public class MatchReplay
    {
        public Guid MatchId { get; }
        public MatchResultVm MatchResultVm { get; }

        public MatchReplay(MatchResultVm matchResultVm)
        {
            MatchResultVm = matchResultVm;
            MatchId = matchResultVm.MatchId;
        }
    }
}
