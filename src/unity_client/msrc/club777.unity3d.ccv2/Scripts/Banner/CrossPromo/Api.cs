/*
 * Fetches cross-promo data from the server as a Unity coroutine. It posts client, version,
 * session, time and language fields to the CrossFetch endpoint, waits for the reply, and works out
 * the HTTP code from the STATUS response header. The outcome is not returned; it is published on
 * the event bus as OnSuccess or OnFail with a Result, so listeners must already be registered
 * before the coroutine is started.
 */
namespace CrossPromo
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using Jalbelio.Events;
	using static Jalbelio.Events.XPromoChannel;

	using UnityEngine;

	public class Api
	{
		/// <summary>
		/// Carries the reply text and the mapped status to event listeners; response is null on
		/// failure.
		/// </summary>
		public class Result
		{
			public StatusCodes statusCode;
			public string response = string.Empty;
		}

		public enum StatusCodes
		{
			OK = 0,
			NOT_MODIFIED = 1,
			ERROR = 2
		}

		public Api () {}

		/// <summary>
		/// Must be run through StartCoroutine; yielding the WWW object suspends the coroutine until
		/// the request completes.
		/// </summary>
		public static IEnumerator GetCrossPromos() {
			WWWForm postData = new WWWForm ();
			postData.AddField ("client_identifier", RenlaLor.GetIdentifier ());
			postData.AddField ("client_version", RenlaLor.VERSION);
			postData.AddField ("app_version", ConfigManager.ConfigVersion.GetFullVersion ());
			postData.AddField ("client_session", RenlaLor.GetSessionId ());
			postData.AddField ("client_timestamp", DateTimeUtil.GetUnixTimestamp ());
			postData.AddField ("culture", Language.CurrentLanguage().ToString ().ToLower ());

			if (Debug.isDebugBuild) {
				postData.AddField ("debug", "DEBUG_KEY_PLACEHOLDER");
			}

			// A hash kept in player prefs is sent with each request; when none is stored, an empty
			// string is sent instead.
			string req_hash = (string)MHPlayerPrefs.GetPref (PrefType.STRING, "mhxp_req_hash", null);
			if (req_hash == null) {
				req_hash = String.Empty;
			}

			postData.AddField ("req_hash", req_hash);
			WWW www = new WWW (ConfigManager.ConfigUrls.Xpromo_base + "CrossFetch", postData);

			yield return www;

			// Stays -1 when there are no response headers or the status line does not match, and
			// -1 maps to ERROR below.
			int code = -1;

			if (www.responseHeaders.Count > 0) {
				string statusCode = www.responseHeaders ["STATUS"];

				// For a status line such as "HTTP/1.1 304 Not Modified", group 1 captures "304",
				// so code becomes 304.
				System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex (@"HTTP\/\d+\.\d+ (\d+)");

				System.Text.RegularExpressions.GroupCollection groups = rgx.Match (statusCode).Groups;

				if (groups.Count > 1) {
					code = int.Parse (groups [1].Value);
				}
			}

			StatusCodes status = StatusCodes.ERROR;

			if (code == 200 || code == 201) {
				status = StatusCodes.OK;
			} else if (code == 304) {
				status = StatusCodes.NOT_MODIFIED;
			}

			// NOT_MODIFIED is also sent as OnSuccess, with the reply text, so success listeners
			// must check statusCode before treating the text as new data.
			if (status == StatusCodes.OK || status == StatusCodes.NOT_MODIFIED) {
				EventBus.Instance.Publish<OnSuccess> (new OnSuccess () {
					response = new Result () {
						response = www.text,
						statusCode = status
					}
				});
			} else {
				EventBus.Instance.Publish<OnFail> (new OnFail () {
					response = new Result () {
						response = null,
						statusCode = status
					}
				});
			}
		}
	}
}
