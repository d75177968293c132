/*
 * Wraps the Facebook Unity SDK for one MonoBehaviour. Start reads the FacebookMHModule settings,
 * optionally calls InitFB, and publishes itself on the EventBus as a provider. Once FB.Init
 * answers through OnInitComplete, an adopted session or a completed login both lead to
 * AfterOnLoginComplete. That method builds userData, then loads the /me fields (from the
 * MHPlayerPrefs cache or a Graph call) and the permissions. Results reach other code only as
 * EventBus events: SessionStart, Login, LoginUserData, LoginFailed and Logout. userData is the
 * shared state: it is null until a login is processed and again after Logout, and ApplyMeData,
 * SetPermissions and HasPermission read it directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using static Jalbelio.Events.FacebookChannel;
using System.Linq;
using Jalbelio.Events;
using Jalbelio.Base;
using static Jalbelio.Events.StickyChannel;

public class FacebookManager : Jalbelio.Base.MHMonoBehaviour
{
	//For this implementation, AFTER LOGIN SUCCESS: GET FIRSTNAME, GET FBID, and GET PERMS

	protected bool autoInitAtStart;
	public bool autoLoginAtInit;
	protected bool autoFetchMePermissionAtLogin;
	protected bool sendAppEvents;
	/// <summary>
	/// Permission names sent with LoginFB, parsed from the comma-separated login_scope setting.
	/// </summary>
	protected string[] loginScope;

	public FacebookUserData userData{ get; private set;}

	protected FacebookAppEventsManager appEventsManager;
	/// <summary>
	/// Set only by the first OnInitComplete; guards both InitFB and repeated init callbacks.
	/// </summary>
	public bool ourInitCalled{ get; private set;}

	private void Start()
	{
		base.Start();

		// With the module disabled the object deactivates and returns before publishing itself, so
		// provider listeners never get an instance.
		if (GetMHModule<FacebookMHModule>().enabled.AsBool == false)
		{
			gameObject.SetActive(false);
			return;
		}

		ourInitCalled = false;
		FacebookMHModule module = GetMHModule<FacebookMHModule>();
		autoInitAtStart = module.auto_init.AsBool;
		autoLoginAtInit = module.auto_login.AsBool;
		autoFetchMePermissionAtLogin = module.auto_fetch_perms.AsBool;

		// Empty pieces are dropped, e.g. "email,,user_friends" gives two entries; spaces around
		// names are kept.
		loginScope = module.login_scope.AsString.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);

		sendAppEvents = module.send_app_events.AsBool;

		if (autoInitAtStart) {
			InitFB ();
		}

		AttachListeners ();

		// Announces this instance so subscribers such as the main menu can keep a reference.
		EventBus.Instance.Publish<ProviderRequestAsync<FacebookManager>>(new ProviderRequestAsync<FacebookManager>(this));
	}

	private void AttachListeners() {

	}

	private void DetachListeners() {

		EventBus.Instance.RemoveAllListeners (this);
	}



	public void InitFB()
	{
		Log ("FBM", "InitFB called");

		// ourInitCalled turns true only in OnInitComplete, so a second call before the SDK answers
		// still reaches FB.Init; the guard in OnInitComplete absorbs the repeat.
		if (ourInitCalled) {
			Logger.Info ("InitFB canceled, already ourInitCalled");
			return;
		}

		Log ("FBM", "FB IsInitialized" + FB.IsInitialized);

		try
		{
			FB.Init(OnInitComplete, OnHideUnity);
		}
		catch (Exception e)
		{
			Logger.Error ("InitFB error"+e);
		}
	}

	/// <summary>
	/// The first time this finds a session while userData is null, it runs the full post-login path
	/// with the current token; later calls only return true.
	/// </summary>
	public bool CheckIfAnyCurrentSession()
	{
		if (FB.IsLoggedIn)
		{
			if (userData == null)
			{
				Logger.Info ("CheckIfAnyCurrentSession found a previous session");
				AfterOnLoginComplete (AccessToken.CurrentAccessToken);
			}
			return true;
		}

		return false;
	}

    /// <summary>
    /// Waits until the end of the frame, then announces the session state and adopts any existing
    /// session.
    /// </summary>
    IEnumerator CheckSessionAfterInit()
	{
		yield return new WaitForEndOfFrame ();

		Log ("FBM", "FB CheckSessionAfterInit" + FB.IsLoggedIn);

		EventBus.Instance.Publish(new SessionStart(FB.IsLoggedIn));

		CheckIfAnyCurrentSession ();
	}

	public void LoginFB()
	{
		Log ("FBM", "LoginFB called for FB APP ID "+FB.AppId);

		// An existing session is adopted instead of opening a login dialog.
		if (CheckIfAnyCurrentSession ()) {
			return;
		}

		try
		{
			// Enumerable.Contains compares whole entries, so only a scope entry that is exactly
			// "publish" selects the publish login; otherwise the read login is used.
			if (loginScope.Contains("publish")) {
				FB.LogInWithPublishPermissions (loginScope, OnLoginComplete);
			} else {
				FB.LogInWithReadPermissions (loginScope, OnLoginComplete);
			}
		}
		catch (Exception e)
		{
			Logger.Error ("LoginFB error"+e);
		}
	}

	public void FetchPermissions()
	{
		FB.API("/me/permissions", HttpMethod.GET, OnPermissionComplete);
	}
	

	/// <summary>
	/// True only for status "granted"; a permission that /me/permissions reports as "declined"
	/// counts as missing.
	/// </summary>
	public bool HasPermission(string perm)
	{
		return userData.Permissions != null && userData.Permissions.ContainsKey (perm) && userData.Permissions [perm] == "granted";
	}

	public bool HasPublishPermission()
	{
		return HasPermission ("publish_actions");
	}

	public bool HasFriendsPermission()
	{
		return HasPermission ("user_friends");
	}

	/// <summary>
	/// Unlike LoginFB, this is a substring test on one name, so "publish_actions" takes the publish
	/// login; the result only refreshes permissions.
	/// </summary>
	public void AskPermission(string perm)
	{
		if (perm.Contains ("publish")) {
			FB.LogInWithPublishPermissions (new List<string> (){ perm }, OnAskpermission);
		} else {
			FB.LogInWithReadPermissions (new List<string> (){ perm }, OnAskpermission);
		}
	}

	public string getAvatarURL()
	{
		if (FB.IsLoggedIn && userData != null) {
			return BuildAvatarFacebookUrl (userData.FbId);
		}

		return null;
	}

	/// <summary>
	/// Returns null for an empty id; otherwise the Graph picture path for that id, e.g. id "42"
	/// ends in "/42/picture".
	/// </summary>
	public static string BuildAvatarFacebookUrl(string fbId){
		if(fbId.Length == 0){
			return null;
		}

		return "https://graph.facebook.com/" + fbId + "/picture";
	}

	/// <summary>
	/// Same path plus a size query, e.g. 200 by 100 ends in "/picture?width=200&amp;height=100".
	/// </summary>
	public static string BuildAvatarFacebookUrl(string fbId, int width, int height){
		if(fbId.Length == 0){
			return null;
		}

		// https://graph.facebook.com/(FACEBOOK_ID)/picture?width=414&height=414
		return "https://graph.facebook.com/" + fbId + "/picture?width=" + width + "&height=" + height;
	}

	public static string GetFBAvatarUrlSizeParams(int width, int height){
		return "?width=" + width + "&height=" + height;
	}

	/// <summary>
	/// Does nothing when not logged in, so no Logout event is published in that case.
	/// </summary>
	public void Logout()
	{
		if (!FB.IsLoggedIn) {
			return;
		}

		FB.LogOut ();

		// Clear runs before the reference is dropped so its setters reset the player's Facebook id
		// and photo path.
		if (userData != null) userData.Clear ();
		userData = null;

		UpdatePermsUI ();

		EventBus.Instance.Publish (new Logout ());
	}

		
	/// <summary>
	/// Uses the cached string array when it has exactly one entry per required field; otherwise
	/// asks the Graph API and caches the answer.
	/// </summary>
	public void FetchMeData()
	{
		if (userData == null) {
			Logger.Error ("FetchMeData called before Login");
			return;
		}

		// Cache is per Facebook id, e.g. id 42 uses key "fb_me_42_".
		string cacheKey = "fb_me_" + userData.FbId+"_";
		List<string> cacheData =  new List<string>(MHPlayerPrefs.GetPrefArray (PrefType.STRING_ARRAY, cacheKey) as string[]);

		Log ("FBM", "FetchMeData cacheData", cacheData == null ? "null" : cacheData.ToString ());

        // A stored array of another length, for example after a field is added to
        // meFieldsRequired, forces a new fetch.
        if (cacheData == null || cacheData.Count != meFieldsRequired.Length)
        {
            FB.API("/me?fields=" + string.Join(",", meFieldsRequired), HttpMethod.GET, result =>
            {
                if (resultIsValid(result))
                {
                    // Values are appended in meFieldsRequired order, which ApplyMeData relies on.
                    cacheData = new List<string>();

                    if (result.ResultDictionary.ContainsKey("name"))
                    {
                        cacheData.Add(result.ResultDictionary["name"] as string);
                    }
                    else
                    {
                        foreach (KeyValuePair<string, object> item in result.ResultDictionary) Debug.Log(item.Key + " : " + item.Value.ToString());
                        // A missing name or first_name throws inside the API callback, so nothing
                        // is cached or applied.
                        throw new UnityException("Could not get name from fb dictionary");
                    }

                    if (result.ResultDictionary.ContainsKey("first_name"))
                    {
                        cacheData.Add(result.ResultDictionary["first_name"] as string);
                    }
                    else
                    {
                        foreach (KeyValuePair<string, object> item in result.ResultDictionary) Debug.Log(item.Key + " : " + item.Value.ToString());
                        throw new UnityException("Could not get first_name from fb dictionary");
                    }

                    if (result.ResultDictionary.ContainsKey("token_for_business"))
                    {
                        cacheData.Add(result.ResultDictionary["token_for_business"] as string);
                    }
                    else
                    {
                        foreach (KeyValuePair<string, object> item in result.ResultDictionary) Debug.Log(item.Key + " : " + item.Value.ToString());
                        // A missing token_for_business does not abort; the placeholder keeps three
                        // entries so the array is still cached and applied.
                        cacheData.Add("dummy_token");
                        Logger.Error("Could not get token_for_business from fb dictionary. Ignore this if you are using a Facebook Test App.");
                    }
                        
                    MHPlayerPrefs.SetPref(PrefType.STRING_ARRAY, cacheKey, cacheData.ToArray());

                    // Runs when the request completes, so LoginUserData can come after the Login
                    // event; on a cache hit it is published before Login.
                    ApplyMeData(cacheData);
                }
                else
                {
                    Logger.Error("FetchMeData invalid result " + result.RawResult + " " + result.ToString());
                }
            });       
        }
        else
        {
            Log("FBM", "Found /me in cache, no need to call FB");
            ApplyMeData(cacheData);
        }
    }

	void ApplyMeData(List<string> cacheData){

		// Each value is found by its field's index in meFieldsRequired, e.g. first_name is index
		// 1.
		if (cacheData != null && cacheData.Count == meFieldsRequired.Length) {

			userData.Name = cacheData [Array.IndexOf(meFieldsRequired, "name")];
			userData.FirstName = cacheData [Array.IndexOf(meFieldsRequired, "first_name")];
			userData.TokenForBusiness = cacheData [Array.IndexOf(meFieldsRequired, "token_for_business")];

			Log("FBM", "Name = ", userData.Name, "Firstname = ", userData.FirstName);

			EventBus.Instance.Publish (new LoginUserData (userData));
		} else {
			Logger.Error ("FetchMeData cacheData malformed at the end");
		}

	}


	public bool IsInitialized()
	{
		return FB.IsInitialized;
	}


	public bool isLoggedInAndHasData()
	{
		return FB.IsLoggedIn && userData != null;
	}

	void OnAskpermission(ILoginResult result)
	{
		Log ("FBM", "OnAskpermission", result.ToString ());
		SetPermissions (result.AccessToken.Permissions);
	}

	/// <summary>
	/// Order matters: the optional auto-login first, then an immediate session check, then a second
	/// check at the end of the frame that also publishes SessionStart. Whichever check first sees a
	/// session with userData null runs the login path.
	/// </summary>
	void OnInitComplete()
	{
		Log ("FBM", "OnInitComplete");
		if (ourInitCalled) {
			Logger.Info ("OnInitComplete already called.");
			return;
		}
		ourInitCalled = true;

		if (autoLoginAtInit) {
			LoginFB ();
		}

        StartCoroutine(CheckSessionAfterInit());
		CheckIfAnyCurrentSession ();

		if (sendAppEvents) {
			appEventsManager = new FacebookAppEventsManager ();
		}
	}

	void OnHideUnity(bool isGameShown)
	{
	}

	/// <summary>
	/// A missing session or an invalid result both publish LoginFailed and stop.
	/// </summary>
	void OnLoginComplete(ILoginResult result)
	{
		Log ("FBM", "FB.Login OnLoginComplete.", result.ToString ());

		if (!FB.IsLoggedIn)
		{
			Logger.Info ("FB.Login failed."+result.ToString ());
			EventBus.Instance.Publish(new LoginFailed ());
			return;
		} 

		if (!resultIsValid (result)) {
			Logger.Info ("OnLoginComplete result is invalid");
			EventBus.Instance.Publish (new LoginFailed ());
			return;
		}

		AfterOnLoginComplete (result.AccessToken);
	}

	/// <summary>
	/// Shared by fresh logins and adopted sessions. The new userData's setters push FbId and
	/// AvatarUrl to the player; FbId must be set before getAvatarURL, and FetchMeData needs it for
	/// the cache key. Any exception publishes LoginFailed and skips Login.
	/// </summary>
	void AfterOnLoginComplete(AccessToken accessToken)
	{
		try {

			if (accessToken == null) {
				Logger.Error ("accessToken is null!");
				EventBus.Instance.Publish (new LoginFailed ());
				return;
			}


			userData = new FacebookUserData (true);

			userData.accessToken = accessToken.TokenString;
			userData.FbId = accessToken.UserId;
			userData.AvatarUrl = getAvatarURL();

			FetchMeData ();

			// With auto_fetch_perms, statuses come from /me/permissions; otherwise every
			// permission on the token counts as granted.
			if (autoFetchMePermissionAtLogin) {
				FetchPermissions ();
			} else {
				SetPermissions (accessToken.Permissions);
			}

		} catch (Exception e) {
			Debug.LogException (e);
			EventBus.Instance.Publish (new LoginFailed ());
			return;
		}

		// Separate try, so an exception from a Login listener is only logged and does not also
		// publish LoginFailed.
		try {
			EventBus.Instance.Publish (new Login (userData));
		} catch (Exception e) {
			Debug.LogException (e);
		}
	}


	void OnPermissionComplete(IGraphResult result)
	{
		Log ("FBM", "OnPermissionComplete" + result.ToString ());

		if (!resultIsValid (result)) {
			Logger.Error ("OnPermissionComplete invalid result");
			return;
		}

		if (result.ResultDictionary == null) {
			Logger.Error ("OnPermissionComplete ResultDictionary is null");
			return;
		}

		// "data" holds objects with "permission" and "status" keys, handled by the List<object>
		// overload.
		if (result.ResultDictionary.ContainsKey ("data")) {
			SetPermissions (result.ResultDictionary ["data"] as List<object>);
		} else {
			Logger.Error ("OnPermissionComplete response contains to 'data' ");
		}
	}

    /// <summary>
    /// Token overload: every listed name is stored as "granted", replacing any earlier map.
    /// </summary>
    void SetPermissions(IEnumerable<string> grantedPermissions)
	{
		Log ("FBM", "SetPermissions Found permission in access token", grantedPermissions.ToString ());

		userData.Permissions = new Dictionary<string,string> ();

		foreach (string s in grantedPermissions) {
			userData.Permissions [s] = "granted";
			Log ("FBM", "SetPermissions Found permission in access token", s);
		}

		UpdatePermsUI ();
	}

	void SetPermissions(List<object> listPerm)
	{
		Log ("FBM", "SetPermissions Found /me/permission ", listPerm.ToString ());

		// The map is reset before the null check, so a null list leaves an empty map and every
		// HasPermission call returns false.
		userData.Permissions = new Dictionary<string,string> ();

		if (listPerm == null) {
			Log ("FBM", "SetPermissions listPerm is null");
			return;
		}

		foreach (object objPerm in listPerm) {

			// Entries that are not dictionaries, or that lack a string permission or status, are
			// skipped.
			Dictionary<string, object> objD = objPerm as Dictionary<string, object>;

			if (objD == null) {
				Log ("FBM", "SetPermissions objD is null");
				continue;
			}

			string permission = objD ["permission"] as string;
			string status = objD ["status"] as string;

			if (permission == null || status == null) {
				Log ("FBM", "SetPermissions permission or status is null");
				continue;
			}

			// The raw status is stored; a repeated name keeps the last status seen.
			userData.Permissions [permission] = status;

			Log ("FBM", "SetPermissions Found permission", permission, status);
		}

		UpdatePermsUI ();
	}

	private void UpdatePermsUI()
	{

	}

    /// <summary>
    /// Order defines the cache layout shared by FetchMeData and ApplyMeData.
    /// </summary>
    readonly string[] meFieldsRequired = new string[] { "name", "first_name", "token_for_business" };
    /// <summary>
    /// Valid means no error text and a non-empty raw response.
    /// </summary>
    bool resultIsValid(IResult result)
	{
		return string.IsNullOrEmpty (result.Error) 
			&& !string.IsNullOrEmpty (result.RawResult);
	}

}
