namespace GoogleMobileAds.Api
{
	/// <summary>Denotes the desired position for the banner ad.</summary>
	public enum AdPosition
	{
		/// <summary>Indicates a banner atop the screen.</summary>
		Top,

		/// <summary>Indicates a banner at the bottom of the screen.</summary>
		Bottom,

		/// <summary>Indicates a banner on the top-left corner of the screen.</summary>
		TopLeft,

		/// <summary>Indicates a banner on the top-right corner of the screen.</summary>
		TopRight,

		/// <summary>Indicates a banner on the bottom-left corner of the screen.</summary>
		BottomLeft,

		/// <summary>Indicates a banner on the bottom-right corner of the screen.</summary>
		BottomRight,

		/// <summary>
		/// Center is the last member. New positions added after it keep the numeric values of Top
		/// through Center unchanged.
		/// </summary>
		Center
	}
}
