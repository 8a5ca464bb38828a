/*
 * Gives implementers a settable string giving why a description was unacceptable.
 */
namespace Sidelines.ViewModels
{
    public interface IDescriptionChange
    {
        string DescriptionUnacceptableReason { get; set; }
    }
}
