// Stand-in for the Google Mobile Ads plugin, an ad service that is not rebuilt here: only the types
// that src/GoogleMobileAds/Common names, with no members, since nothing calls one.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
    }

    public class AdSize
    {
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class CustomNativeEventArgs : EventArgs
    {
    }
}
