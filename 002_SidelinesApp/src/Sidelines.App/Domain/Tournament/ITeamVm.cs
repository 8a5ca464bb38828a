using System;

namespace Sidelines.App.Domain.Tournament
{
    // A tournament team, as the group and the knock-out stages both show it
    public interface ITeamVm
    {
        Guid PublicManagerGuid { get; }
        string Team { get; }
        string Manager { get; }
        bool ShowPremium { get; }
        /// <summary>
        /// A byte, so the range is 0 to 255.
        /// </summary>
        byte DivisionId { get; }
    }
}
