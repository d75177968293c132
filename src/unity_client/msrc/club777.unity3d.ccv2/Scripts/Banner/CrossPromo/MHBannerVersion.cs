/*
 * One visual variant of a banner: its download state, orientation, image, colours, pack
 * identifiers, clickable zones and sizes.
 */
namespace CrossPromo
{
	using UnityEngine;
	using System.Collections.Generic;
	using Jalbelio.Base;

	public class MHBannerVersion : MHObject
	{
		/// <summary>
		/// Read by MHBanner's filters; a version is never picked until this is true.
		/// </summary>
		public bool downloaded;
		public bool isMissOut;

		/// <summary>
		/// Defaults to ANY, the enum's zero value, so a new version matches every requested
		/// orientation.
		/// </summary>
		public Orientation orientation;
		public string slug = "invalid_v_slug";
		public string image = string.Empty;

		public string backgroundColor = string.Empty;
		public string backgroundGradientStart = string.Empty;
		public string backgroundGradientEnd = string.Empty;

		public string packNonPayer = string.Empty;
		public string packRegular = string.Empty;
		public string packDolphin = string.Empty;

		public string oldPackNonPayer = string.Empty;
		public string oldPackRegular = string.Empty;
		public string oldPackDolphin = string.Empty;

		public List<MHBannerVersionZone> zones = new List<MHBannerVersionZone> ();

		public Size size = new Size ();
		public BannerSize bannerSize = new BannerSize();

		public class Size: MHObject
		{
			public int width;
			public int height;
		}

		public class BannerSize: MHObject
		{
			/// <summary>
			/// Defaults to -2 for both sides, whereas Size defaults to 0.
			/// </summary>
			public int width = -2;
			public int height = -2;
		}

		public enum Orientation
		{
			ANY = 0,
			PORTRAIT = 1,
			LANDSCAPE = 2
		}
	}
}
