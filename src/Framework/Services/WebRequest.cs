/*
 * Posts form data to a URL in a coroutine and reports the outcome through success or failure
 * callbacks. Each request gets client identity fields added to the caller's dictionary, plus a
 * timestamp, and the HTTP status line decides which callback runs. The CIL manager reference
 * arrives later through a provider event and is used only when present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;


/// <summary>
/// Service class used for handling web requests.
/// </summary>
public class WebRequest : MHObject
{
	protected CILManager cil;

	public WebRequest()
	{
		// Until a CILManager provider is announced, cil stays null and requests go out without
		// cil_id.
		EventBus.Instance.AddListener<ProviderRequestAsync<CILManager>>(this, delegate(ProviderRequestAsync<CILManager> ev) {
			cil = ev.instance;
		});
	}

	public enum StatusCodes
	{
		OK,
		NOT_MODIFIED,
		ERROR
	}

	public class Result
	{
		public string response;
		public string error;
		public StatusCodes status;
		/// <summary>
		/// Raw HTTP code, or -1 when no status could be read; status holds the category derived
		/// from it.
		/// </summary>
		public int statusCode;

		public Result ()
		{
		
		}

		/// <summary>
		/// Each call parses response afresh; nothing is cached.
		/// </summary>
		public JSONObject GetResponseAsJsonObject()
		{
			return new JSONObject(response);
		}


		public SimpleJSON.JSONNode GetResponseAsJSON()
		{
			return SimpleJSON.JSON.Parse(response);
		}
	}

	public class WebRequestCallback
	{
		public delegate void OnSuccess(Result result);
		public delegate void OnFail(Result result);

		public OnSuccess onSuccess;
		public OnFail onFail;

		public WebRequestCallback(OnSuccess _success, OnFail _fail)
		{
			onSuccess = _success;
			onFail = _fail;
		}
	}

	
	/// <summary>
	/// Execute the specified web request.
	/// </summary>
	public void Execute(string url, Dictionary<string, string> paramList, WebRequestCallback callbacks, bool useMainThread = true)
	{
		// Writes into the caller's dictionary, so the added keys remain in it after the call.
		PutClientParams(paramList);

		if(useMainThread)
		{
			mono.StartCoroutine(__execute(url, paramList, callbacks));
		} else {
			throw new UnityException("Not implemented yet");
		}
	}


	public void Execute(string url, Dictionary<string, string> paramList, WebRequestCallback callbacks, Dictionary<string, string> fakeParams, bool useMainThread = true)
	{
		PutClientParams(paramList);

		// Applied after the client parameters, so a fake value replaces a client field of the same
		// name.
		foreach(string key in fakeParams.Keys)
		{
			paramList[key] = fakeParams[key];
		}

		if(useMainThread)
		{
			mono.StartCoroutine(__execute(url, paramList, callbacks));
		} else {
			throw new UnityException("Not implemented yet");
		}
		
	}

	
	/// <summary>
	/// Coroutine to execute the web request in the main unity thread.
	/// </summary>
	private IEnumerator __execute (string url, Dictionary<string, string> paramList, WebRequestCallback callbacks)
	{
		WWWForm postData = new WWWForm();

		foreach(KeyValuePair<string, string> kv in paramList)
		{
			postData.AddField(kv.Key, kv.Value);
		}

		postData.AddField("client_timestamp", DateTimeUtil.GetUnixTimestamp());

		Logger.Warn("WebRequestDo " + url + " with " + postData.ToString());

		var www = new WWW(url, postData);
		yield return www;

		Logger.Warn("WebRequestDone " + www.isDone);

		int code = -1;
		// A status line such as "HTTP/1.1 304 Not Modified" yields 304; without headers or a
		// match, code stays -1 and the request counts as an error.
		if (www.responseHeaders.Count > 0)
		{
			string statusCode = www.responseHeaders["STATUS"];
			var rgx = new Regex(@"HTTP\/\d+\.\d+ (\d+)");
			GroupCollection groups = rgx.Match(statusCode).Groups;
			if (groups.Count > 1)
			{
				code = int.Parse(groups[1].Value);
			} 



		}

		StatusCodes status = StatusCodes.ERROR;

		if (code == 200 || code == 201)
		{
			status = StatusCodes.OK;
		} else if (code == 304)
		{
			status = StatusCodes.NOT_MODIFIED;
		}

		
		if (status == StatusCodes.OK || status == StatusCodes.NOT_MODIFIED)
		{
			if (callbacks.onSuccess != null) callbacks.onSuccess(new Result(){response = www.text, status = status, statusCode = code});
		} else 
		{
			if (callbacks.onFail != null) callbacks.onFail(new Result(){response = www.text, status = status, statusCode = code, error = www.error});
		}
	}


	/// <summary>
	/// Puts the client parameters.
	/// </summary>
	private void PutClientParams(Dictionary<string, string> paramList)
	{
		// Keys with these names that the caller already set are overwritten on every request.
		paramList["client_identifier"] = ConfigManager.ConfigMain.GetProjectAndPlatform();
		paramList["client_version"] = ConfigManager.ConfigVersion.GetFullVersion();
		paramList["client_session"] = MHSessionID.Get();

		paramList["client_device"] = MHDeviceID.deviceUniqueIdentifier;

		if (cil != null && cil.HasData())
		{
			paramList["cil_id"] = cil.currentDocument.cilID.ToString();
		}

		// Debug builds add a debug field; other builds never send it.
		if (Debug.isDebugBuild)
		{
            paramList["debug"] = "DEBUG_KEY_PLACEHOLDER";
		}
	}
}
