// Stand-in for Plugin.InAppBilling (not served here): a billing service that answers unpaid.
namespace Plugin.InAppBilling
{
    public interface IInAppBilling
    {
    }

    public class InAppBillingProduct
    {
    }

    public class InAppBillingPurchase
    {
    }
}
