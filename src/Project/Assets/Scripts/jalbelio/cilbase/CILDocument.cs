/*
 * Wraps a server JSON response describing a user's identity across games, picks out the entry for
 * the current game, and answers queries about payer status, lifetimes, tokens and played games.
 * The constructor validates the response step by step. success becomes true only when every check
 * passes; otherwise the failure is logged and the document is left partly filled. UpdateLocalField
 * edits the current game's fields in memory and marks the document dirty. The nested
 * CilEventChannel classes are event payloads carrying a manager, a document or flags.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;


namespace Jalbelio.CIL 
{
	public class CILDocument : MHObject {

		private JSONNode rawData;
		private JSONNode serverResponse;

		/// <summary>
		/// The checks run in this order: no "error" field, a "data" field, the five mandatory data
		/// fields, a game entry matching forGameID, a non-empty cilId that is not the text "null",
		/// non-empty globals, and at least one of device_id or btoken. Any exception is caught and
		/// logged, and success stays false.
		/// </summary>
		public CILDocument(JSONNode serverResponse, string forGameID) 
		{
		success = false;
		isDirty = false;
		this.serverResponse = serverResponse;

		try 
			{
			if (serverResponse["error"]!=null) 
				{
				Debug.LogError("Error in server response[data] (cil)" + serverResponse["error"].Value);
				return;
				}

			if (!HasAllFields (serverResponse, new List<string> { 
				"data"
				}))
				{
				Debug.LogError("Data field not found in server response (cil)");
				return;
				}
			rawData = serverResponse["data"];

			if (!HasAllFields(rawData,new List<string> {
				"globals",
				"games",
				"now",
				"new_user",
				"cilId"
				}))
				{
				Debug.LogError("Missing field(s) in server response[data] (cil)");
				return;
				}

			cilID = rawData["cilId"].Value;
			globalFields = rawData["globals"].AsObject;
			// The user counts as new only when the flag exists and reads as true.
			isNewUser = rawData ["new_user"] != null && rawData ["new_user"].AsBool;
			// Takes the first game entry whose game_id equals forGameID.
			foreach (JSONNode n in rawData["games"].AsArray)
				{
				if (n["game_id"].Value==forGameID) 
					{
					projectFields = n.AsObject;
					break;
					}
				}

			if (projectFields==null || projectFields.Count==0) 
				{
				Debug.LogError("Missing current game_id in server response[data] (cil)" + forGameID);
				return;
				}

			if (String.IsNullOrEmpty(cilID) || cilID=="null") 
				{
				Debug.LogError("Missing cilID in server response[data] (cil)");
				return;
				}


			if (globalFields==null || globalFields.Count==0) 
				{
				Debug.LogError("Missing globalFields in server response[data] (cil)");
				return;
				}

			if (GetDeviceId()==null && GetFacebookBusinessToken()==null)
				{
				Debug.LogError("Missing device_id AND btoken from server response[globals] (cil)");
				return;
				}

			// Counts all games in the response, not just the current one.
			projectCount = rawData["games"].AsArray.Count;

			// The server's "now" timestamp, not the device clock, is the reference time for both
			// lifetime methods.
			currentServerUnixTime = DateTimeUtil.UnixTimeStampToDateTime (rawData["now"].AsDouble);

			success = true;
		} 
		catch (Exception e) 
			{
			Debug.LogException(e);
			}

		}

		public JSONClass projectFields {get; private set;}
		public JSONNode projectCustomDataFields {get { return projectFields ["custom_data"];}}
		public JSONClass globalFields {get; private set;}
		/**
		 * True if at least one of the fields pass the 'fieldName' and is > 0
		 */
		public bool IsPayer(bool onlyLocal=false) 
		{
		return HasPositiveField ("is_payer", onlyLocal) || IsDolphin (onlyLocal);
		}

		public bool IsDolphin(bool onlyLocal=false) 
		{
		return HasPositiveField ("is_dolphin", onlyLocal);
		}

		public int GetCurrentProjectLifetime() 
		{
		try 
			{
			// Whole days since the current game's register_date, because TimeSpan.Days truncates.
			// For example, one day and 23 hours gives 1. Any exception gives 0.
			var registerDate = DateTimeUtil.UnixTimeStampToDateTime(projectFields ["register_date"].AsDouble);
			var diff = currentServerUnixTime - registerDate;
			return diff.Days;

			} 
		catch (Exception e) 
			{
			Debug.LogException (e);
			}
		return 0;
		}

		/// <summary>
		/// Uses globals "created_at" when present. Otherwise it uses the earliest register_date
		/// across the current game and all games. For example, dates of 1000, 800 and 1200 start
		/// from 800.
		/// </summary>
		public int GetBiggestLifetime() {
			try {
				double registerDate = projectFields["register_date"].AsDouble;

				if (globalFields ["created_at"] == null) {
					foreach (JSONNode n in rawData["games"].AsArray) {
						if (n["register_date"].AsDouble < registerDate) 
							registerDate = n["register_date"].AsDouble;
					}
				} else {
					registerDate = globalFields ["created_at"].AsDouble;
				}

				var registerDateTime = DateTimeUtil.UnixTimeStampToDateTime(registerDate);
				var diff = currentServerUnixTime - registerDateTime;
				return diff.Days;

			}
			catch (Exception e) 
			{
				Debug.LogException (e);
			}
			return 0;
		}


		protected bool HasPositiveField(string fieldName, bool onlyLocal) 
		{
		try 
			{
			// The current game is checked first. With onlyLocal set, the search stops there;
			// otherwise every game entry is scanned.
			if (HasPositiveValue (projectFields, fieldName))
				return true;

			if (onlyLocal) 
				return false;

			foreach (JSONNode n in rawData["games"].AsArray)
				{
				if (HasPositiveValue (n.AsObject, fieldName)) 
					return true;
				}
			} 
		catch (Exception e) 
			{
			Debug.LogException(e);
			}

		return false;
		}

		protected bool HasPositiveValue(JSONClass parent, string fieldName) 
		{
		// A missing parent, a missing field or a value that reads as zero or less gives false.
		return (parent != null && parent [fieldName] != null && parent [fieldName].AsInt > 0);
		}

		public bool IsGuest() 
		{
		// A user without a non-empty business token counts as a guest.
		return String.IsNullOrEmpty((string)globalFields["btoken"]);
		}

		public string GetFacebookBusinessToken()
		{
		return (string)globalFields ["btoken"];
		}

		public string GetDeviceId()
		{
		return (string)globalFields ["device_id"];
		}

		public bool HasPlayed(string gameID) 
		{
		try 
			{
			foreach (JSONNode n in rawData["games"].AsArray)
				{
				if (n["game_id"].Value==gameID) 
					{
					return true;
					}
				}
			} 
		catch (Exception e) 
			{
			Debug.LogException(e);
			}
		return false;
		}

		/// <summary>
		/// Returns the named field of the first game whose game_id matches. It returns null when no
		/// game matches or an exception is logged.
		/// </summary>
		public string GetFieldValueFor(string fieldName, string gameID) {
			try {
					foreach(JSONNode n in rawData ["games"].AsArray) {
						if (n["game_id"].Value == gameID) {
						return n[fieldName];
						}
					}
			} catch (Exception e) {
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>
		/// Stops and returns false at the first missing field, logging a warning that names it.
		/// </summary>
		protected bool HasAllFields(JSONNode parentNode, List<string> mandatoryFields) 
		{
			try {
			foreach (string mandatory in mandatoryFields)
				{
				if (parentNode [mandatory] == null) 
					{
					Logger.Warn("HasAllFields Cannot find field " + mandatory + " in " + parentNode.ToString());
					return false;
					}
				}
			}
		catch (Exception e) 
			{
			Debug.LogException (e);
			}
		return true;
		}


		public bool isDirty {get; private set;}
		public bool success{get; private set;}
		public DateTime currentServerUnixTime {get; private set;}
		public bool isNewUser{get; private set;}
		public string cilID{get; private set;}
		public int projectCount {get; private set;}

		public void UpdateLocalField(string fieldName, string value) 
		{
		try 
			{
			// The dirty flag is set before the write, so it stays set even if the write throws.
			isDirty = true;
			// This overload sets the Value of the node for that field, while the JSONNode overload
			// replaces the whole node.
			projectFields[fieldName].Value = value;
			}
		catch (Exception e) 
			{
			Debug.LogException(e);
			}
		}

		public void UpdateLocalField(string fieldName, JSONNode value) 
		{
		try 
			{
			isDirty = true;
			projectFields[fieldName] = value;
			} 
		catch (Exception e) 
			{
			Debug.LogException(e);
			}
		}


		/// <summary>
		/// Returns the whole server response as text, or an empty string when there was none.
		/// </summary>
		public override string ToString ()
		{
			if (serverResponse == null)
				return string.Empty;

		return serverResponse.ToString ();
		}
	}

	/// <summary>
	/// Event payload types derived from GameEvent. Each nested class carries the data for one kind
	/// of identity or sync event.
	/// </summary>
	public class CilEventChannel : GameEvent {

		public string channelName = "CilEventChannel";

		public class NewIdentity : CilEventChannel {
			public CILManager cilManager {get; private set;}
			public CILDocument cilDocument {get; private set; }

			public NewIdentity(CILManager cilManager, CILDocument cilDocument) {
				this.cilManager = cilManager;
				this.cilDocument = cilDocument;
			}
		}

		public class DocumentUpdate : CilEventChannel {
			public CILManager cilManager {get; private set;}
			public CILDocument cilDocument {get; private set; }
			public bool updateFromServer { get; private set; }

			/// <summary>
			/// updateFromServer defaults to false.
			/// </summary>
			public DocumentUpdate(CILManager cilManager, CILDocument cilDocument, bool updateFromServer = false) {
				this.cilManager = cilManager;
				this.cilDocument = cilDocument;
				this.updateFromServer = updateFromServer;
			}
		}

		public class SyncStarted : CilEventChannel {

			public bool expectNewIdentity { get; private set;}

			/// <summary>
			/// Tells listeners whether this sync is expected to yield a new identity.
			/// </summary>
			public SyncStarted(bool expectNewIdentity) {
				this.expectNewIdentity = expectNewIdentity;
			}
		}

		public class SyncFinished : CilEventChannel {

			public bool newDocumentWithSuccess{ get; private set;}
			public CILManager cilManager {get; private set;}

			public SyncFinished(bool newDocumentWithSuccess, CILManager cilManager) {
				this.newDocumentWithSuccess = newDocumentWithSuccess;
				this.cilManager = cilManager;
			}
		}

		public class Register : CilEventChannel {

			public bool isFirstProject {get; private set; }

			public Register(bool isFirstProject) {
				this.isFirstProject = isFirstProject;
			}

		}

		public class CustomDataUpdated : CilEventChannel {
			public string key { get; private set; }
			public string value { get; private set; }
			public bool triggerSendUpdate { get; private set; }

			/// <summary>
			/// triggerSendUpdate defaults to true.
			/// </summary>
			public CustomDataUpdated(string key, string value, bool triggerSendUpdate = true) {
				this.key = key;
				this.value = value;
				this.triggerSendUpdate = triggerSendUpdate;
			}
		}
	}
}
