/*
 * Builds TrackingChannel.LogEvent objects from a category, action, label, value and optional
 * extras, writes each to the log and publishes it on the EventBus. Extras is an enum-like set of
 * keys for the extras dictionary, each with an int value and a short string name. The protected
 * userManager and magicManager fields are set by subclasses such as QuestEventsTrackingManager.
 */
using UnityEngine;
using System.Collections;
using Jalbelio.Base;
using System.Collections.Generic;
using Jalbelio.Events;

namespace AlraVex {
	public class TrackingBase : MHObject {
		[System.Serializable]
		public sealed class Extras : EnumBase<Extras, int> {
			public Extras()
				: base() {}
		
			private Extras(int Value, string Name)
				: base(Value, Name) {}
			
			
			public static readonly Extras REF = new Extras(1, "ref");
			public static readonly Extras SOURCE_APP = new Extras(2, "s_app");
			public static readonly Extras TARGET_APP = new Extras(3, "t_app");
			public static readonly Extras BANNER = new Extras(4, "bn");
			public static readonly Extras BANNER_VERSION = new Extras(5, "bv");
			public static readonly Extras ZONE = new Extras(6, "zo");
			
			public static new IEnumerable<Extras> All { get { return EnumBase<Extras, int>.All; } }
			
			/// <summary>
			/// Lower-cases the input, parses it, and returns the member equal to the parsed value,
			/// or null when none matches.
			/// </summary>
			public static Extras GetEnum(string str)
			{
				foreach(var o in All)
				{
					if(o == (Extras.Parse(str.ToLower())))
					{
						return o;
					}
				}
				return null;
			}
			
			/// <summary>
			/// Unlike GetEnum, this parses the string as given, without lower-casing.
			/// </summary>
			public static explicit operator Extras(string str)
			{
				return EnumBase<Extras, int>.Parse(str);
			}
		}

		protected UserManager userManager;
		protected MagicManager magicManager;

		public TrackingBase ()
		{

		}

		protected void LogEvent(string category, string action, string label, Dictionary<Extras, string> extras = null)
		{
			// Sends the event with a value of 0.
			LogEvent (category, action, label, 0, extras);
		}

		protected virtual void LogEvent(string category, string action, string label, long value, Dictionary<Extras, string> extras = null)
		{
			var logEvent = new TrackingChannel.LogEvent ();
			// If filling or logging the event throws, it is not published.
			try 
			{
				logEvent.category = category;
				logEvent.action = action;
				logEvent.label = label;
				logEvent.value = value;
				logEvent.timestamp = DateTimeUtil.GetUnixTimestampMillis ();
				logEvent.extras = extras;

				Log ("LogEvent " + logEvent.GetGAEventToString ()); 
			} catch (System.Exception e) {
				Debug.LogException (e);
				return;
			}

			try 
			{
				EventBus.Instance.Publish<TrackingChannel.LogEvent> (logEvent);
			} catch (System.Exception e)
			{
				Debug.LogException (e);
			}
		}
	}
}
