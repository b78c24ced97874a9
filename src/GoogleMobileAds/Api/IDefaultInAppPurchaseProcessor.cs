/*
 * Handles finished purchases, checks whether a SKU is valid and supplies an Android public key.
 */
namespace GoogleMobileAds.Api
{
	public interface IDefaultInAppPurchaseProcessor
	{
		void ProcessCompletedInAppPurchase(IInAppPurchaseResult result);


		bool IsValidPurchase(string sku);

		string AndroidPublicKey { get; }
	}
}
