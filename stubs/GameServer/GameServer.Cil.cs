// The game servers' stand-in, part 2: CIL, the cloud user document (CILManager, CILDocument). One
// document per Facebook business token ("btoken") or, for a guest, per "device_id"; each sync's "json"
// (the changed fields of the game "game") is kept in the document's entry for that game and the whole
// document is answered: data.cilId, data.globals (device_id, btoken, created_at), data.games (game_id,
// register_date and the kept fields), data.now, data.new_user (true when the game's entry was made).
// "##datetime##" and "##date##" in a value become the server's time (the day's start for ##date##).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
	class CilUserDocument
	{
		public string CilId;
		public JObject Globals;
		public List<JObject> Games = new List<JObject>();
	}

	static readonly List<CilUserDocument> cilDocuments = new List<CilUserDocument>();

	/// <summary>The game entry ("games" item) of the document with this CIL id, as kept, or null.</summary>
	public static JObject CilGame(string cilId, string game)
	{
		lock (gate)
		{
			var doc = cilDocuments.FirstOrDefault(d => d.CilId == cilId);
			var entry = doc == null ? null : doc.Games.FirstOrDefault(g => (string)g["game_id"] == game);
			return entry == null ? null : (JObject)entry.DeepClone();
		}
	}

	static void ClearCil() { cilDocuments.Clear(); }

	static Reply CilUser(Dictionary<string, string> fields)
	{
		string game = Field(fields, "game");
		string device = Field(fields, "device_id");
		string btoken = Field(fields, "btoken");
		if (string.IsNullOrEmpty(game) || (string.IsNullOrEmpty(device) && string.IsNullOrEmpty(btoken)))
			return Reply.Json(new JObject { ["error"] = "game and device_id or btoken are needed" });

		JObject changes;
		try { changes = JObject.Parse(Field(fields, "json", "{}")); }
		catch (Exception) { return Reply.Json(new JObject { ["error"] = "json is not a JSON object" }); }

		long now = Now();
		var doc = string.IsNullOrEmpty(btoken)
			? cilDocuments.FirstOrDefault(d => string.IsNullOrEmpty((string)d.Globals["btoken"]) && (string)d.Globals["device_id"] == device)
			: cilDocuments.FirstOrDefault(d => (string)d.Globals["btoken"] == btoken);
		if (doc == null)
		{
			doc = new CilUserDocument { CilId = (cilDocuments.Count + 1).ToString(), Globals = new JObject { ["device_id"] = device, ["created_at"] = now } };
			if (!string.IsNullOrEmpty(btoken)) doc.Globals["btoken"] = btoken;
			cilDocuments.Add(doc);
		}
		else if (!string.IsNullOrEmpty(device)) doc.Globals["device_id"] = device;

		var entry = doc.Games.FirstOrDefault(g => (string)g["game_id"] == game);
		bool newUser = entry == null;
		if (newUser)
		{
			entry = new JObject { ["game_id"] = game, ["register_date"] = now };
			doc.Games.Add(entry);
		}
		string dayStart = new DateTimeOffset(DateTimeOffset.FromUnixTimeSeconds(now).UtcDateTime.Date, TimeSpan.Zero).ToUnixTimeSeconds().ToString();
		foreach (var change in changes.Properties())
		{
			var value = change.Value.DeepClone();
			if (value.Type == JTokenType.String)
				value = ((string)value).Replace("##datetime##", now.ToString()).Replace("##date##", dayStart);
			entry[change.Name] = value;
		}

		var data = new JObject
		{
			["cilId"] = doc.CilId,
			["globals"] = doc.Globals.DeepClone(),
			["games"] = new JArray(doc.Games.Select(g => g.DeepClone())),
			["now"] = now,
			["new_user"] = newUser,
		};
		return Reply.Json(new JObject { ["data"] = data });
	}
}
