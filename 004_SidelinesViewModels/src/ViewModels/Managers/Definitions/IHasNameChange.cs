/*
 * Gives implementers a settable string giving why a name was unacceptable.
 */
namespace Sidelines.ViewModels
{
    public interface IHasNameChange
    {
        string NameUnacceptableReason { get; set; }
    }
}
