namespace GoogleMobileAds.Api
{
	/// <summary>The type of native ad to load.</summary>
	public enum NativeAdType
	{
		/// <summary>A native template ad.</summary>
		CustomTemplate
	}
}
