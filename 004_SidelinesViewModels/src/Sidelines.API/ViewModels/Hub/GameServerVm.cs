/*
 * Describes one game server by its host and a readable description.
 */
namespace Sidelines.ViewModels.Hub
{
    public class GameServerVm
    {
        public string ServerHost { get; set; }
        public string Description { get; set; }
    }
}
