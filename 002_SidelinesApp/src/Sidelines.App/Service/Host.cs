
/*
 * Holds one settable App reference that other code can share.
 */
namespace Sidelines.App.Service {
    public class Host {
        public App Instance { get; set; }
    }
}
