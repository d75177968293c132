/*
 * Holds the string-backed enums used to read cross-promo data: Param names the client values that
 * conditions compare, Type names the entry kinds, and PlacementZone names where in the game an
 * entry can appear. Each enum lists its values as static instances and offers a GetEnum lookup
 * that normalises case in its own way before comparing through an explicit string cast. GetEnum
 * returns null when nothing matches, so callers have to handle null.
 */
namespace CrossPromo
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Jalbelio.Base;

	public class MHxPromo : MHObject
	{
		public MHxPromo ()
		{

		}

		/// <summary>
		/// The private constructor means only the static fields below exist as instances; these are
		/// the keys of ValidatorData and the names checked by ConditionParam.
		/// </summary>
		public sealed class Param : EnumBase<Param, int>
		{
			private Param(int Value, string Name): base(Value, Name) { }
			
			public static readonly Param has_facebook = new Param(1, "has_facebook");
			public static readonly Param paying_status = new Param(2, "paying_status");
			public static readonly Param lifetime = new Param(3, "lifetime");
			public static readonly Param magic = new Param(4, "magic");
			public static readonly Param is_jalbelio = new Param(5, "is_jalbelio");
			public static readonly Param ai_level = new Param(6, "ai_level");
			public static readonly Param megasale_on = new Param(7, "megasale_on");
			public static readonly Param device_type = new Param(8, "device_type");
			public static readonly Param tournaments_played = new Param(9, "tournaments_played");
			public static readonly Param tournament_wins = new Param(10, "tournament_wins");
			public static readonly Param tournaments_lost = new Param(11, "tournaments_lost");
			public static readonly Param sdk_version = new Param(12, "sdk_version");
			public static readonly Param dp_units = new Param(13, "dp_units");
			public static readonly Param platform = new Param(14, "platform");
			public static readonly Param os = new Param(14, "os");
			public static readonly Param os_version = new Param(15, "os_version");
			public static readonly Param app_version = new Param(16, "app_version");
			public static readonly Param device_model = new Param(17, "device_model");
			/// <summary>
			/// The field is named diamond, but its string name is "diamonds", and that name is what
			/// lookups match.
			/// </summary>
			public static readonly Param diamond = new Param(18, "diamonds");


			public static IEnumerable<Param> All { get { return EnumBase<Param, int>.All; } }
			
			/// <summary>
			/// The input is lower-cased, since every Param name is lowercase. It runs the explicit
			/// cast once per element while looping; null means no element matched.
			/// </summary>
			public static Param GetEnum(string str){
				foreach (Param element in All){
					if(element == (Param)str.ToLower()){
						return element;
					}
				}
				return null;
			}
			/// <summary>
			/// Hands the conversion to the base Parse, so how an unknown string is handled depends
			/// on that method.
			/// </summary>
			public static explicit operator Param (string str){
				return Parse(str);
			}
		}

        /// <summary>
        /// Kinds of promo entry, named with a MOBILE_ prefix. Banner.type and XPromoSlot.typeString
        /// refer to these.
        /// </summary>
        public sealed class Type : EnumBase<Type, int>
        {
            private Type(int Value, string Name) : base(Value, Name) { }

            public static readonly Type BANNER = new Type(1, "MOBILE_BANNER");
            public static readonly Type FLOATING_BANNER = new Type(2, "MOBILE_FLOATING_BANNER");
            public static readonly Type INTERSTITIAL = new Type(3, "MOBILE_INTERSTITIAL");
            public static readonly Type TRIPPLE_INTERSTITIAL = new Type(4, "MOBILE_TRIPPLE_INTERSTITIAL");
            public static readonly Type APPLOVIN_INTERSTITIAL = new Type(5, "MOBILE_APPLOVIN_INTERSTITIAL");
            /// <summary>
            /// MHBanner treats this type as needing the IAP layer to be loaded, and
            /// XPromoSlot.IsSale compares against its string form.
            /// </summary>
            public static readonly Type MOBILE_SALE = new Type(6, "MOBILE_SALE");
            public static readonly Type DIRECT_BUTTON = new Type(7, "MOBILE_DIRECT_BUTTON");
			public static readonly Type ADMOB_BANNER = new Type(8, "MOBILE_ADMOB_BANNER");
			public static readonly Type ADMOB_INTERSTITIAL = new Type(9, "MOBILE_ADMOB_INTERSTITIAL");
			public static readonly Type FAN_BANNER = new Type(10, "MOBILE_FAN_BANNER");
			public static readonly Type FAN_INTERSTITIAL = new Type(11, "MOBILE_FAN_INTERSTITIAL");
			public static readonly Type FAN_NATIVE_BUTTON = new Type(12, "MOBILE_FAN_NATIVE_BUTTON");
            public static readonly Type ADMOB_REWARDED = new Type(13, "MOBILE_ADMOB_REWARDED");
			public static readonly Type EMPTY_SLOT = new Type(13, "MOBILE_EMPTY_SLOT");

            public static IEnumerable<Type> All { get { return EnumBase<Type, int>.All; } }

            /// <summary>
            /// The input is upper-cased to match the uppercase names, then compared through the
            /// explicit cast; null comes back on no match.
            /// </summary>
            public static Type GetEnum(string str)
            {
                foreach (Type element in All)
                {
                    if (element == (Type)str.ToUpper())
					{
                        return element;
                    }
                }
                return null;
            }
            public static explicit operator Type(string str)
            {
                return Parse(str);
            }
        }

		/// <summary>
		/// Unlike the other enums here, it has public constructors and is marked Serializable, so
		/// code outside this class can create instances.
		/// </summary>
		[Serializable]
		public sealed class PlacementZone : EnumBase<PlacementZone, int>
		{
			public PlacementZone () { }
			
			public PlacementZone(int Value, string Name): base(Value, Name) { }
			
			public static readonly PlacementZone BANNER_IN_GAME_ROUND_1 = new PlacementZone(1, "MOBILE_BANNER_IN_GAME_ROUND_1");
			public static readonly PlacementZone BANNER_IN_GAME_ROUND_2 = new PlacementZone(2, "MOBILE_BANNER_IN_GAME_ROUND_2");
			public static readonly PlacementZone BANNER_IN_GAME_ROUND_3 = new PlacementZone(3, "MOBILE_BANNER_IN_GAME_ROUND_3");
			public static readonly PlacementZone BANNER_IN_COOLDOWN_WON = new PlacementZone(4, "MOBILE_BANNER_IN_COOLDOWN_WON");
			public static readonly PlacementZone BANNER_IN_COOLDOWN_LOST = new PlacementZone(5, "MOBILE_BANNER_IN_COOLDOWN_LOST");
            public static readonly PlacementZone BANNER_MAIN_MENU = new PlacementZone(6, "MOBILE_BANNER_MAIN_MENU");
			public static readonly PlacementZone INTERSTITIAL_IN_GAME_ROUND_1 = new PlacementZone(7, "MOBILE_INTERSTITIAL_IN_GAME_ROUND_1");
			public static readonly PlacementZone INTERSTITIAL_IN_GAME_ROUND_2 = new PlacementZone(8, "MOBILE_INTERSTITIAL_IN_GAME_ROUND_2");
			public static readonly PlacementZone INTERSTITIAL_MAIN_MENU = new PlacementZone(9, "MOBILE_INTERSTITIAL_MAIN_MENU");
			public static readonly PlacementZone INTERSTITIAL_AFTER_TOURNEY_WIN = new PlacementZone(10, "MOBILE_INTERSTITIAL_AFTER_TOURNEY_WIN");
			public static readonly PlacementZone INTERSTITIAL_AFTER_TOURNEY_WIN_CLOSED = new PlacementZone(11, "MOBILE_INTERSTITIAL_AFTER_TOURNEY_WIN_CLOSED");
			public static readonly PlacementZone INTERSTITIAL_AFTER_TOURNEY_LOSE = new PlacementZone(12, "MOBILE_INTERSTITIAL_AFTER_TOURNEY_LOSE");
			public static readonly PlacementZone INTERSTITIAL_IN_COOLDOWN_LOST = new PlacementZone(13, "MOBILE_INTERSTITIAL_IN_COOLDOWN_LOST");
			public static readonly PlacementZone INTERSTITIAL_IN_COOLDOWN_WIN = new PlacementZone(14, "MOBILE_INTERSTITIAL_IN_COOLDOWN_WIN");
            public static readonly PlacementZone INTERSTITIAL_MORE_GAMES_BUTTON = new PlacementZone(15, "MOBILE_INTERSTITIAL_MORE_GAMES_BUTTON");
            public static readonly PlacementZone INTERSTITIAL_AFTER_MAGIC_FREE = new PlacementZone(16, "MOBILE_INTERSTITIAL_AFTER_MAGIC_FREE");
            public static readonly PlacementZone INTERSTITIAL_BEFORE_NAGGING = new PlacementZone(17, "MOBILE_INTERSTITIAL_BEFORE_NAGGING");
			public static readonly PlacementZone INTERSTITIAL_AFTER_SHOP_CLOSED = new PlacementZone(18, "MOBILE_INTERSTITIAL_AFTER_SHOP_CLOSED");
			/// <summary>
			/// XPromoSlot.IsMissoutSale checks for this zone.
			/// </summary>
			public static readonly PlacementZone INTERSTITIAL_AFTER_MAIN_SALE_CLOSED = new PlacementZone(19, "MOBILE_INTERSTITIAL_AFTER_MAIN_SALE_CLOSED");
			public static readonly PlacementZone DIRECT_BUTTON_MAIN_MENU = new PlacementZone(20, "MOBILE_DIRECT_BUTTON_MAIN_MENU");
			public static readonly PlacementZone INTERSTITIAL_START_APP = new PlacementZone(21, "MOBILE_INTERSTITIAL_START_APP");
			public static readonly PlacementZone INTERSTITIAL_BEFORE_ROUND_SP = new PlacementZone(22, "MOBILE_INTERSTITIAL_BEFORE_ROUND_SP");
			public static readonly PlacementZone BANNER_IN_GAME_ROUND_SP = new PlacementZone(23, "MOBILE_BANNER_IN_GAME_ROUND_SP");
		    public static readonly PlacementZone INTERSTITIAL_HALF_SCREEN = new PlacementZone(24, "MOBILE_INTERSTITIAL_HALF_SCREEN");
		    public static readonly PlacementZone NATIVE_BUTTON_NEW_GAME = new PlacementZone(24, "MOBILE_NATIVE_BUTTON_NEW_GAME");
		    public static readonly PlacementZone INTERSTITIAL_AFTER_ROUND = new PlacementZone(25, "MOBILE_INTERSTITIAL_AFTER_ROUND");
			public static readonly PlacementZone REWARDED_IN_SHOP = new PlacementZone(26, "MOBILE_REWARDED_IN_SHOP");




			public static IEnumerable<PlacementZone> All { get { return EnumBase<PlacementZone, int>.All; } }
			
			/// <summary>
			/// The input is upper-cased before comparison, so "mobile_banner_main_menu" finds
			/// BANNER_MAIN_MENU; null comes back on no match.
			/// </summary>
			public static PlacementZone GetEnum(string str){
				foreach (PlacementZone element in All){
					if(element == (PlacementZone)str.ToUpper()){
						return element;
					}
				}
				return null;
			}
			public static explicit operator PlacementZone (string str){
				return Parse(str);
			}
		}
	}
}
