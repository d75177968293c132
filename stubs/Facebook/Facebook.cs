// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a plain sign-in that signs in one local user,
// with no network. Init succeeds; a login grants the asked permissions to the local user (LocalUserId,
// LocalUserName) and is kept in PlayerPrefs like the SDK keeps its token on the device; the Graph API
// answers /me and /me/permissions from that user. App events are kept in LoggedEvents and written to standard
// error ("Facebook app event ...").
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}
	public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
	public interface IGraphResult : IResult { IList<object> ResultList { get; } }

	public class AccessToken
	{
		public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
		{
			TokenString = tokenString; UserId = userId; ExpirationTime = expirationTime; Permissions = permissions.ToList();
		}
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
	}

	class Result : ILoginResult, IGraphResult
	{
		public Result(object answer, string error, AccessToken token)
		{
			Error = error;
			AccessToken = token;
			if (answer == null) return;
			RawResult = JsonConvert.SerializeObject(answer);
			ResultDictionary = answer as IDictionary<string, object>;
			ResultList = answer as IList<object>;
		}
		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public IList<object> ResultList { get; private set; }
		public string RawResult { get; private set; }
		/// <summary>
		/// Always false here, so a caller's cancel branch never runs against this stub; in the SDK
		/// a login or dialog that the user closes comes back with Cancelled true.
		/// </summary>
		public bool Cancelled { get { return false; } }
		public AccessToken AccessToken { get; private set; }
		public override string ToString() { return Error ?? RawResult ?? ""; }
	}

	public static class FB
	{
		const string PrefKey = "facebook_stand_in_permissions";

		public static string LocalUserId = "1000000000000001";
		public static string LocalUserName = "Local Player";
		/// <summary>The app events logged (ActivateApp, purchases, custom events), as "name" or "name:value".</summary>
		public static readonly List<string> LoggedEvents = new List<string>();

		/// <summary>
		/// A fixed string here, whereas the SDK gives the app id set in the project's Facebook
		/// settings.
		/// </summary>
		public static string AppId { get { return "stand-in-app-id"; } }
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		static FB() { Engine.OnReset += () => { IsInitialized = false; AccessToken.CurrentAccessToken = null; LoggedEvents.Clear(); }; }

		static AccessToken TokenFor(IEnumerable<string> permissions)
		{
			return new AccessToken("stand-in-token-" + LocalUserId, LocalUserId, DateTime.UtcNow.AddDays(60), permissions);
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			var kept = PlayerPrefs.GetString(PrefKey, null);
			if (kept != null) AccessToken.CurrentAccessToken = TokenFor(kept.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
			if (onInitComplete != null) onInitComplete();
		}

		/// <summary>
		/// Grants at once and calls back before returning, whereas the SDK shows a login dialog and
		/// calls back only after the user answers it.
		/// </summary>
		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			if (!IsInitialized) throw new InvalidOperationException("Facebook object is not yet loaded.  Did you call FB.Init()?");
			var granted = new List<string>(AccessToken.CurrentAccessToken == null ? new string[0] : AccessToken.CurrentAccessToken.Permissions);
			foreach (var p in (permissions ?? new string[0]).Concat(new[] { "public_profile" })) if (!granted.Contains(p)) granted.Add(p);
			var token = TokenFor(granted);
			AccessToken.CurrentAccessToken = token;
			PlayerPrefs.SetString(PrefKey, string.Join(",", granted));
			var answer = new Dictionary<string, object> { { "user_id", token.UserId }, { "access_token", token.TokenString }, { "granted_permissions", string.Join(",", granted) } };
			if (callback != null) callback(new Result(answer, null, token));
		}
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(permissions, callback); }
		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(permissions, callback); }

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			PlayerPrefs.DeleteKey(PrefKey);
		}

		/// <summary>Answers /me (id, name, first_name, token_for_business) and /me/permissions from the local user.</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			// method and formData are never read, so a POST or DELETE gets the same answer as a
			// GET and nothing is stored; the SDK sends the request to the Graph API.
			Result result;
			var path = query.Split('?')[0].TrimEnd('/');
			var token = AccessToken.CurrentAccessToken;
			if (token == null) result = new Result(null, "An active access token must be used to query information about the current user.", null);
			else if (path == "/me" || path == "me")
			{
				var all = new Dictionary<string, object> { { "id", LocalUserId }, { "name", LocalUserName }, { "first_name", LocalUserName.Split(' ')[0] }, { "token_for_business", "business-" + LocalUserId } };
				var fields = query.Contains("fields=") ? query.Substring(query.IndexOf("fields=") + 7).Split('&')[0].Split(',') : new[] { "id", "name" };
				var answer = new Dictionary<string, object>();
				foreach (var f in fields.Concat(new[] { "id" })) if (all.ContainsKey(f)) answer[f] = all[f];
				result = new Result(answer, null, token);
			}
			else if (path == "/me/permissions" || path == "me/permissions")
			{
				var data = token.Permissions.Select(p => (object)new Dictionary<string, object> { { "permission", p }, { "status", "granted" } }).ToList();
				result = new Result(new Dictionary<string, object> { { "data", data } }, null, token);
			}
			else result = new Result(null, "The stand-in has no Graph data for " + query, token);
			if (callback != null) callback(result);
		}

		static void KeepEvent(string logged) { LoggedEvents.Add(logged); Console.Error.WriteLine("Facebook app event " + logged); }
		public static void ActivateApp() { KeepEvent("fb_mobile_activate_app"); }
		/// <summary>
		/// parameters are dropped here, whereas the SDK sends them with the event.
		/// </summary>
		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			KeepEvent(valueToSum.HasValue ? logEvent + ":" + valueToSum.Value : logEvent);
		}
		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			KeepEvent("fb_mobile_purchase:" + logPurchase + " " + currency);
		}
	}
}
