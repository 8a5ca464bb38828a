/*
 * Holds a list of game servers, each a GameServerVm with a host and description.
 */
using System.Collections.Generic;

namespace Sidelines.ViewModels.Hub
{
    public class GameServerListVm
    {
        public List<GameServerVm> Servers { get; set; }
    }
}
