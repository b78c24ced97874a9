using System;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common {
    // This client interface defines events and methods supported by AdLoader,
    // the ad surface to load native ads.
    internal interface IAdLoaderClient {
        // Notifies the developer that the AdLoader received a native custom
        // template ad.
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        // Notifies the developer that the AdLoader received a native ad, but was
        // unable to load it due to the error contained in AdFailedToLoadEventArgs.
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        // Loads the native ad for displaying mediated native ad formats.
        void LoadAd(AdRequest request);
    }
}
