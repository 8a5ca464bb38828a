/*
 * Gives implementers one settable cooldown expiry, held as a long tick count.
 */
namespace Sidelines.ViewModels
{
    public interface IHasCooldown
    {
        long CooldownExpiryTimeUtcTicks { get; set; }
    }
}
