/*
 * Pairs an account email with the server host it belongs to.
 */
namespace Sidelines.ViewModels.Hub
{
    public class HubAccountVm
    {
        public string Email { get; set; }
        public string ServerHost { get; set; }
    }
}
