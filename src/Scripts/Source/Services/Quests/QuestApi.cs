/*
 * Wraps the quest HTTP endpoints: each public request method checks that the CIL has data, builds
 * a string-keyed parameter dictionary, sends it to a URL made from the module's quests version and
 * an action name, and parses the JSON reply. Results come back asynchronously through the caller's
 * callbacks. An exception while parsing is logged and swallowed, so neither callback runs, while a
 * failed request runs failCallback. The helpers map lowercase server strings to enums, pick
 * localized text with an English fallback, and write event counts as a JSON array.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.CIL;
using Jalbelio;
using Jalbelio.Currencies;
using SimpleJSON;
using UnityEngine;

namespace Jalbelio.QuestsV2 {
	public class QuestApi : MHObject, IQuestProvider {
		/// <summary>
		/// Publishes a ProviderRequestAsync wrapping this instance on the shared EventBus as soon
		/// as it is built, so every new QuestApi publishes again.
		/// </summary>
		public QuestApi() {
			EventBus.Instance.Publish (new ProviderRequestAsync<IQuestProvider> (this));
		}

		/// <summary>
		/// Fetches the full quest list. The early return for a missing or empty CIL calls neither
		/// callback, so a caller waiting on a reply gets none. When logQuests is true, each parsed
		/// model is written through Log.
		/// </summary>
		public void GetQuestsFromServer(CILManager cil, QuestMHModule module, Action<List<QuestModel>> callback, Action failCallback, bool logQuests = false) {
			if (cil == null || !cil.HasData()) {
				Log ("QuestApi Aborting GetAllQuests() - no CIL");
				return;
			}

			List<QuestModel> questList = new List<QuestModel> ();

			Dictionary<string, string> parameters = new Dictionary<string, string> ();
		 	// game is the lowercased project code, and client_identifier prefixes that same value
		 	// with "web_". For example, a code printing as "Abc" gives "abc" and "web_abc".
		 	parameters.Add ("game", ConfigManager.ConfigMain.projectCode.ToString ().ToLower ());
			parameters.Add ("client_identifier", "web_" + ConfigManager.ConfigMain.projectCode.ToString ().ToLower ());
			// quests_version goes out as a string here and is read as an int for the URL, so a
			// version of 2 targets "/quests/v2/Get".
			parameters.Add ("client_version", module.quests_version.AsString);	
			parameters.Add ("client_timestamp", DateTimeUtil.GetUnixTimestamp ().ToString ());	
			parameters.Add ("client_session", MHSessionID.Get ());
			parameters.Add ("cil_id", cil.currentDocument.cilID.ToString ());
			WebRequest webRequest = new WebRequest ();
			webRequest.Execute (GetQuestsApiUrl(module.quests_version.AsInt, "Get"), parameters, new WebRequest.WebRequestCallback (new WebRequest.WebRequestCallback.OnSuccess ((WebRequest.Result result) => {
				try {
					JSONNode response = result.GetResponseAsJSON ();
					JSONArray questsArray = response ["data"].AsArray;
					// Every model built from this reply is stamped with this one serverTime.
					int newServerTime = ParseServerTime (response ["time"]);

					// When AsArray yields null, this throw lands in the catch below, so neither
					// callback nor failCallback runs.
					if (questsArray == null) {
						throw new UnityException ("LDB JSON for request is malformed." + result.ToString ());
					}

					foreach (JSONNode quest in questsArray) {
						QuestModel questModel = new QuestModel ();
						questModel.project = (string)quest ["project"];
						// The enum lookups throw on an unknown string. That stops the whole loop,
						// so callback is not called even for quests already parsed.
						questModel.rewardName = GetCurrencyNameTypeFromString ((string)quest ["reward_type"]);
						questModel.rewardValue = quest ["reward_value"].AsInt;
						questModel.questEvent = GetEventTypeFromString ((string)quest ["event_type"]);
						questModel.multiplier = quest ["multiplier"].AsInt;
						questModel.requiredValue = quest ["required_value"].AsInt;
						questModel.difficulty = GetQuestDifficultyFromString ((string)quest ["difficulty"]);
						questModel.questResetType = (string)quest ["event_reset_type"];
						// title and objective hold one entry per language code and are reduced to
						// a single string for the current language.
						questModel.title = GetStringFromJsonNodeBaseOnLanguage (quest ["title"]);
						questModel.objective = GetStringFromJsonNodeBaseOnLanguage (quest ["objective"]);
						questModel.id = (string)quest ["id"];
						questModel.acceptedAtTimestamp = quest ["accepted_at"].AsInt;
						questModel.progress = quest ["progress"].AsInt;
						questModel.finished = quest ["finished"].AsBool;
						questModel.finishedAtTimestamp = quest ["finished_at"].AsInt;
						questModel.claimed = quest ["claimed"].AsBool;
						questModel.serverTime = newServerTime;

						if (logQuests) {
							Log ("QUEST: " + questModel);
						}

						questList.Add (questModel);
					}

					if (callback != null) {
						callback (questList);
					}
				} catch (Exception ex) {
					UnityEngine.Debug.LogException (ex);
				}
			}), new WebRequest.WebRequestCallback.OnFail ((WebRequest.Result result) => {
				Log ("QuestApi GetAllQuests FAIL: " + result.response + result.statusCode.ToString());
				if (failCallback != null) {
					failCallback ();
				}
			})), true);
		}

		/// <summary>
		/// Sends the counted events. An empty dictionary returns before any request and calls no
		/// callback, and a null one throws at the Count check.
		/// </summary>
		public void UpdateQuestsOnServer(CILManager cil, QuestMHModule module, Dictionary<QuestEvent, int> questEvents, Action<List<QuestModel>, int> callback, Action failCallback) {
			if (cil == null || !cil.HasData()) {
				Log ("QuestApi aborting UpdateQuest() - no CIL");
				return;
			}

			if (questEvents.Count == 0) {
				Log ("QuestApi no quests to Update!");
				return;
			}

			Dictionary<string, string> parameters = new Dictionary<string, string> ();
			parameters.Add ("game", ConfigManager.ConfigMain.projectCode.ToString ().ToLower ());
			parameters.Add ("events", GetStringParamFromQuestEvents (questEvents));
			parameters.Add ("cil_id", cil.currentDocument.cilID.ToString ());

			WebRequest webRequest = new WebRequest ();
			webRequest.Execute (GetQuestsApiUrl(module.quests_version.AsInt, "Update"), parameters, new WebRequest.WebRequestCallback (new WebRequest.WebRequestCallback.OnSuccess ((WebRequest.Result result) => {
				try {
					JSONNode response = result.GetResponseAsJSON ();
					JSONArray updatedQuestsJson = response ["data"].AsArray;
					int newServerTime = ParseServerTime (response ["time"]);

					if (updatedQuestsJson == null) {
						throw new UnityException ("LDB JSON for request is malformed." + result.ToString ());
					}

					List<QuestModel> updatedQuests = new List<QuestModel> ();
					// Only id, updated_at, progress, finished, finished_at and server time are
					// filled in. All other fields keep the values of a new QuestModel.
					foreach (JSONNode quest in updatedQuestsJson) {
						QuestModel questModel = new QuestModel ();
						questModel.id = (string)quest ["id"];
						// The server's updated_at value is stored as-is in secondsSinceLastUpdate.
						questModel.secondsSinceLastUpdate = quest ["updated_at"].AsInt;
						questModel.progress = quest ["progress"].AsInt;
						questModel.finished = quest ["finished"].AsBool;
						questModel.finishedAtTimestamp = quest ["finished_at"].AsInt;
						questModel.serverTime = newServerTime;

						updatedQuests.Add (questModel);
					}

					if (callback != null) {
						// The server time is passed separately as well as being stamped on each
						// model.
						callback (updatedQuests, newServerTime);
					}
				} catch (Exception ex) {
					UnityEngine.Debug.LogException (ex);
				}
			}), new WebRequest.WebRequestCallback.OnFail ((WebRequest.Result result) => {
				Log ("QuestApi UpdateQuestsOnServer FAIL: " + result.response + result.statusCode.ToString());
				if (failCallback != null) {
					failCallback ();
				}
			})), true);
		}

		/// <summary>
		/// Wraps the single id in a JSON array string, so "q1" is sent as ["q1"]. On success, only
		/// "time" is read from the reply, and the same questId is handed back with it.
		/// </summary>
		public void AcceptQuestOnServer(CILManager cil, QuestMHModule module, string questId, Action<string, int> callback, Action failCallback) {
			if (cil == null || !cil.HasData()) {
				Log ("QuestApi aborting AcceptQuestOnServer(questId) - no CIL");
				return;
			}

			Dictionary<string, string> parameters = new Dictionary<string, string> ();
			parameters.Add ("cil_id", cil.currentDocument.cilID.ToString ());
			parameters.Add ("game", ConfigManager.ConfigMain.projectCode.ToString ().ToLower ());
			parameters.Add ("quests", "[\"" + questId + "\"]");

			WebRequest webRequest = new WebRequest ();
			webRequest.Execute (GetQuestsApiUrl(module.quests_version.AsInt, "Accept"), parameters, new WebRequest.WebRequestCallback (new WebRequest.WebRequestCallback.OnSuccess ((WebRequest.Result result) => {
				try {
					JSONNode response = result.GetResponseAsJSON ();
					int newServerTime = ParseServerTime (response ["time"]);
					callback (questId, newServerTime);
				} catch (Exception ex) {
					UnityEngine.Debug.LogException (ex);
				}
			}), new WebRequest.WebRequestCallback.OnFail ((WebRequest.Result result) => {
				Log ("QuestApi AcceptQuestOnServer FAIL: " + result.response + result.statusCode.ToString());
				if (failCallback != null) {
					failCallback ();
				}
			})), true);
		}

		/// <summary>
		/// Sends no quest ids. The server's "data" array is read as the claimed ids, each entry
		/// cast to a string.
		/// </summary>
		public void ClaimRewardsFromServer(CILManager cil, QuestMHModule module, Action<List<string>, int> callback, Action failCallback) {
			if (cil == null || !cil.HasData()) {
				Log ("QuestApi aborting ClaimRewardsFromServer() - no CIL");
				return;
			}

			Dictionary<string, string> parameters = new Dictionary<string, string> ();
			parameters.Add ("cil_id", cil.currentDocument.cilID.ToString ());
			parameters.Add ("game", ConfigManager.ConfigMain.projectCode.ToString ().ToLower ());

			WebRequest webRequest = new WebRequest ();
			webRequest.Execute (GetQuestsApiUrl(module.quests_version.AsInt, "Claim"), parameters, new WebRequest.WebRequestCallback (new WebRequest.WebRequestCallback.OnSuccess ((WebRequest.Result result) => {
				try {
					JSONNode response = result.GetResponseAsJSON ();
					JSONArray claimedQuestIdsJsonArray = response ["data"].AsArray;
					int newServerTime = ParseServerTime (response ["time"]);

					if (claimedQuestIdsJsonArray == null) {
						throw new UnityException ("LDB JSON for request is malformed." + result.ToString ());
					}

					List<string> claimedQuestIds = new List<string> ();
					foreach (JSONNode quest in claimedQuestIdsJsonArray) {
						claimedQuestIds.Add ((string)quest);
					}

					if (callback != null) {
						callback (claimedQuestIds, newServerTime);
					}
				} catch (Exception ex) {
					UnityEngine.Debug.LogException (ex);
				}
			}), new WebRequest.WebRequestCallback.OnFail ((WebRequest.Result result) => {
				Log ("QuestApi ClaimRewardsFromServer FAIL: " + result.response + result.statusCode.ToString());
				if (failCallback != null) {
					failCallback ();
				}
			})), true);
		}
	
		/// <summary>
		/// Unlike Accept, the id is sent as a plain "quest_id" value rather than an array. On
		/// success, only "time" is read from the reply.
		/// </summary>
		public void ResetQuestOnServer(CILManager cil, QuestMHModule module, string questId, Action<string, int> callback, Action failCallback) {
			if (cil == null || !cil.HasData()) {
				Log ("QuestApi aborting ResetQuestOnServer(questId) - no CIL");
				return;
			}

			Dictionary<string, string> parameters = new Dictionary<string, string> ();
			parameters.Add ("cil_id", cil.currentDocument.cilID.ToString ());
			parameters.Add ("game", ConfigManager.ConfigMain.projectCode.ToString ().ToLower ());
			parameters.Add ("quest_id", questId);

			WebRequest webRequest = new WebRequest ();
			webRequest.Execute (GetQuestsApiUrl(module.quests_version.AsInt, "Reset"), parameters, new WebRequest.WebRequestCallback (new WebRequest.WebRequestCallback.OnSuccess ((WebRequest.Result result) => {
				try {
					JSONNode response = result.GetResponseAsJSON ();
					int newServerTime = ParseServerTime (response ["time"]);

					if (callback != null) {
						callback (questId, newServerTime);
					}
				} catch (Exception ex) {
					UnityEngine.Debug.LogException (ex);
				}
			}), new WebRequest.WebRequestCallback.OnFail ((WebRequest.Result result) => {
				Log ("QuestApi ResetQuestOnServer FAIL: " + result.response + result.statusCode.ToString());
				if (failCallback != null) {
					failCallback ();
				}
			})), true);
		}
		#region Helpers
		/// <summary>
		/// Builds a JSON array of [name, count] pairs in dictionary enumeration order, e.g. {A:3,
		/// B:1} gives [["a",3],["b",1]]. The counter i adds a comma between pairs but not after the
		/// last, and an empty dictionary gives "[]".
		/// </summary>
		public string GetStringParamFromQuestEvents(Dictionary<QuestEvent, int> questEvents) {
			string questEventsParam = "[";
			int i = 0;
			foreach (QuestEvent key in questEvents.Keys) {
				questEventsParam += "[\"" + key.ToString ().ToLower() +"\"," + questEvents[key].ToString () + "]";
				i++;
				if (i < questEvents.Count) {
					questEventsParam += ",";
				}
			}
			questEventsParam += "]";
			return questEventsParam;
		}

		/// <summary>
		/// Compares lowercased, trimmed enum names with the lowercased, trimmed input and returns
		/// the first match. No match throws, and a null argument throws at ToLower.
		/// </summary>
		public QuestDifficulty GetQuestDifficultyFromString(string difficulty) {
			foreach (QuestDifficulty i in Enum.GetValues(typeof(QuestDifficulty))) {
				if (i.ToString().ToLower().Trim() == difficulty.ToLower().Trim()) {
					return i;
				}
			}
			throw new UnityException ("Quest difficulty not found: " + difficulty);
		}

		/// <summary>
		/// Same case- and whitespace-insensitive matching as the difficulty lookup, over
		/// QuestEvent.
		/// </summary>
		public QuestEvent GetEventTypeFromString(string eventType) {
			foreach (QuestEvent i in Enum.GetValues(typeof(QuestEvent))) {
				if (i.ToString().ToLower().Trim() == eventType.ToLower().Trim()) {
					return i;
				}
			}
			throw new UnityException ("Quest event type not found: " + eventType);
		}

		/// <summary>
		/// Same matching over CurrencyName, used for the reward type.
		/// </summary>
		public CurrencyName GetCurrencyNameTypeFromString(string currency) {
			foreach (CurrencyName i in Enum.GetValues(typeof(CurrencyName))) {
				if (i.ToString().ToLower().Trim() == currency.ToLower().Trim()) {
					return i;
				}
			}
			throw new UnityException ("Currency type not found: " + currency);
		}

		/// <summary>
		/// Reads the entry keyed by the current language code in lowercase. If that is null or
		/// empty, it reads the "en" entry instead. An exception is logged and the value held so far
		/// is returned, which is string.Empty if it failed before the first read.
		/// </summary>
		public string GetStringFromJsonNodeBaseOnLanguage(JSONNode node) {
            LanguageCode languageCode = Language.CurrentLanguage();
            string value = string.Empty;
			try {
                value = node[languageCode.ToString().ToLower().Trim()];
				// if the language is not supported return english text
				if(string.IsNullOrEmpty(value)) {
					value = node[LanguageCode.EN.ToString().ToLower().Trim()];
				}
			} catch (Exception ex) {
				UnityEngine.Debug.LogError(ex);
			}
            return value;
		}

		/// <summary>
		/// For example, version 2 and "Claim" give Mhapi_base + "/quests/v2/Claim".
		/// </summary>
		public string GetQuestsApiUrl(int version, string requestName) {
			return ConfigManager.ConfigUrls.Mhapi_base+ "/quests/v" + version.ToString () + "/" + requestName;
		}

		public int ParseServerTime(JSONNode jsonServerTime) {
			return jsonServerTime.AsInt;
		}

		/// <summary>
		/// Passes straight through to DateTimeUtil and is not used by the request methods here.
		/// </summary>
		public int GetNumberOfResetIntervalsForTimestamps(int lastTime, int newTime, int resetHour) {
			return DateTimeUtil.GetNumberOfResetIntervalsForTimestamps (lastTime, newTime, resetHour);
		}
		#endregion
	}
}
