/*
 * A region of a banner version, such as a button, ribbon or close button. It holds its link, text,
 * style, images and bounds, and download flags for its normal and pressed images.
 */
namespace CrossPromo
{
	using System;
	using System.Collections;
    using System.Collections.Generic;
	using Jalbelio.Base;

	public class MHBannerVersionZone : MHObject
	{
		public string name;
		public string url;
		public string text;
		public string other_text;
		public string color;
		public float fontSize;

		public Type type;

		public string ios_app_id;
		public string bundle_id;

		public string image_normal = string.Empty;
		public string image_pressed = string.Empty;
		public Bounds bounds = new Bounds ();

		/// <summary>
		/// MHBanner counts a zone as ready only when this flag and downloaded_pressed are both
		/// true.
		/// </summary>
		public bool downloaded_normal;
		public bool downloaded_pressed;

		public bool clickable;
		public bool closeModal;

		public class Bounds: MHObject
		{
			public float top;
			public float left;
			public float width;
			public float height;
		}

		public sealed class Type : EnumBase<Type, int>
		{
			private Type(int Value, string Name): base(Value, Name) { }

			public static readonly Type NORMAL = new Type(1, "normal");
			public static readonly Type BUTTON = new Type(2, "button");
			public static readonly Type RIBBON = new Type(3, "ribbon");
			public static readonly Type NEW_PACKAGE = new Type(4, "new_package");
			public static readonly Type CLOSE_BUTTON = new Type(5, "close_button");
			
			public static IEnumerable<Type> All { get { return EnumBase<Type, int>.All; } }
			
			/// <summary>
			/// The input is lower-cased to match the lowercase names, then compared through the
			/// explicit cast; null comes back when no element matches.
			/// </summary>
			public static Type GetEnum(string str){
				foreach (Type status in All){
					if(status == (Type)str.ToLower()){
						return status;
					}
				}
				return null;
			}
			public static explicit operator Type (string str){
				return Parse(str);
			}
		}
	}
}
