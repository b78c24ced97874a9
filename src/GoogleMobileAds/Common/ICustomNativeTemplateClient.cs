using System.Collections.Generic;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common {
    // This client interface defines methods supported by a custom native template
    // ad.
    internal interface ICustomNativeTemplateClient {
        // Returns the ID for the native custom template ad, as defined by the AdMob
        // API.
        string GetTemplateId();

        // Returns the image value with the specified key as a byte array.
        byte[] GetImageByteArray(string key);

        // Returns a list of available asset names
        List<string> GetAvailableAssetNames();

        // Returns the text value with the specified key.
        string GetText(string key);

        // Performs the click action reported for the native ad.
        void PerformClick(string assetName);

        // Records that the native ad was shown.
        void RecordImpression();
    }
}
