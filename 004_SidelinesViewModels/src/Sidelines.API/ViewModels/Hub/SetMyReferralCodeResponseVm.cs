/*
 * Reports two flags on setting a referral code: in use, success.
 */
namespace Sidelines.ViewModels.Hub
{
    public class SetMyReferralCodeResponseVm
    {
        public bool InUse { get; set; }
        public bool IsSuccess { get; set; }
    }
}
