using System;
using System.Collections.Generic;
using AlraVex;
using Newtonsoft.Json;

namespace Jalbelio.Events {
	public class TrackingChannel : GameEvent {
		public string channelName = "TrackingChannel";

		private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings {
			TypeNameHandling = TypeNameHandling.None,
			NullValueHandling = NullValueHandling.Include,
			MissingMemberHandling = MissingMemberHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace
		};

		/// <summary>
		/// An event as it is stored until sent (JSON text).
		/// </summary>
		public static string Serialize<T>(T ev) {
			return JsonConvert.SerializeObject(ev, serializerSettings);
		}

		public static T Deserialize<T>(string data) {
			return JsonConvert.DeserializeObject<T>(data, serializerSettings);
		}

		/// <summary>
		/// Reads a stored LogEvent; false when the text is not one.
		/// </summary>
		public static bool TryDeserialize(string data, out LogEvent ev) {
			ev = null;
			if (string.IsNullOrEmpty(data)) {
				return false;
			}
			try {
				ev = Deserialize<LogEvent>(data);
			} catch (Exception) {
				ev = null;
			}
			return ev != null && !string.IsNullOrEmpty(ev.category);
		}

		/// <summary>
		/// One analytics event: category / action / label with an optional value, when it happened (unix ms)
		/// and extra cross-promo fields.
		/// </summary>
		public class LogEvent : TrackingChannel {
			public string category;
			public string action;
			public string label;
			public long value;
			public long timestamp;

			[JsonIgnore]
			public Dictionary<TrackingBase.Extras, string> extras;

			/// <summary>
			/// The extras by their short names, as they are stored and sent.
			/// </summary>
			public Dictionary<string, string> extrasByName {
				get {
					if (extras == null) {
						return null;
					}
					var byName = new Dictionary<string, string>(extras.Count);
					foreach (var pair in extras) {
						if (pair.Key != null) {
							byName[pair.Key.Name] = pair.Value;
						}
					}
					return byName;
				}
				set {
					if (value == null) {
						extras = null;
						return;
					}
					extras = new Dictionary<TrackingBase.Extras, string>(value.Count);
					foreach (var pair in value) {
						var key = TrackingBase.Extras.GetEnum(pair.Key);
						if (key != null) {
							extras[key] = pair.Value;
						}
					}
				}
			}

			public LogEvent() {
			}

			/// <summary>
			/// Google Analytics form: "category / action / label / value".
			/// </summary>
			public string GetGAEventToString() {
				return string.Format("{0} / {1} / {2} / {3}", category, action, label, value);
			}

			/// <summary>
			/// MH analytics form: "category|action|label|value @timestamp" plus the extras.
			/// </summary>
			public string GetMHEventToString() {
				var text = string.Format("{0}|{1}|{2}|{3} @{4}", category, action, label, value, timestamp);
				var byName = extrasByName;
				if (byName != null) {
					foreach (var pair in byName) {
						text += " " + pair.Key + "=" + pair.Value;
					}
				}
				return text;
			}

			/// <summary>
			/// The event as MH analytics receives it: c(ategory), a(ction), l(abel), v(alue), t(imestamp) and the extras.
			/// </summary>
			public JSONObject GetAsJsonForMhAnalytics() {
				var json = new JSONObject(JSONObject.Type.OBJECT);
				json.AddField("c", category ?? string.Empty);
				json.AddField("a", action ?? string.Empty);
				json.AddField("l", label ?? string.Empty);
				json.AddField("v", value);
				json.AddField("t", timestamp);
				var byName = extrasByName;
				if (byName != null) {
					foreach (var pair in byName) {
						json.AddField(pair.Key, pair.Value ?? string.Empty);
					}
				}
				return json;
			}
		}
	}
}
