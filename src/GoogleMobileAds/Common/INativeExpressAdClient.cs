using System;
using GoogleMobileAds.Api;  

namespace GoogleMobileAds.Common
{
	/// <summary>
	/// Native express ad client. It uses the same event set as the banner client, with its own view
	/// lifecycle.
	/// </summary>
	internal interface INativeExpressAdClient
	{
		event EventHandler<EventArgs> OnAdLoaded;

		/// <summary>
		/// Raised in place of OnAdLoaded when a request fails. The args carry the error.
		/// </summary>
		event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		event EventHandler<EventArgs> OnAdOpening;

		event EventHandler<EventArgs> OnAdClosed;

		event EventHandler<EventArgs> OnAdLeavingApplication;

		// Creates a native express ad view.
		void CreateNativeExpressAdView(string adUnitId, AdSize adSize, AdPosition position);

		// Loads an ad on the NativeExpressAdView instance.
		void LoadAd(AdRequest request);

		// Shows the native express ad view.
		void ShowNativeExpressAdView();

		// Hides the native express ad view.
		void HideNativeExpressAdView();

		// Destroys the native express ad view.
		void DestroyNativeExpressAdView();
	}
}
