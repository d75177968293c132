// Stand-in for the game's servers (not a library): the leaderboard, CIL (cloud save), quests and
// cross-promo APIs, the content server (CDN: the nagging/version file), the analytics endpoint and the
// Loggly crash log. A plain in-memory HTTP server (System.Net.HttpListener) on 127.0.0.1 at a free port;
// Start() sets GAME_SERVER_URL for the process, so the game's URL settings (ConfigUrls) point at it.
// It keeps what was posted and answers from it, in the form the game's parsers read; an unknown route
// answers 404. Routes are matched by their tail, whatever base path the settings give:
//   POST .../leaderboard/v{n}/UserData|Ranks|DeleteUser|MoveToLdb   (GameServer.Leaderboards.cs)
//   POST .../cil3/v1/User                                            (GameServer.Cil.cs)
//   POST .../quests/v{n}/Get|Update|Accept|Claim|Reset               (GameServer.Quests.cs)
//   POST .../CrossFetch          the banners a test set (XPromoBanners), 304 when req_hash is current
//   GET  .../cdn/{path}          a file PUT or POSTed to that path before (or SetCdnFile), else 404
//   GET  .../analytics/{project}?data=BASE64   the decoded events are kept (Analytics)
//   POST .../loggly/inputs/{token}/tag/{tags}/ the crash log is kept
// Posted lists every request with its fields and the answer; Clear() forgets all that was kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
	/// <summary>One request the server received and what it answered.</summary>
	public class Request
	{
		public string Method;
		/// <summary>The path without the query, e.g. "/api/leaderboard/v1/Ranks".</summary>
		public string Path;
		/// <summary>The form fields of a POST, or the query's fields of a GET.</summary>
		public Dictionary<string, string> Fields;
		public string Body;
		public int Status;
		public string Answer;
		public override string ToString() { return Method + " " + Path + " -> " + Status; }
	}

	/// <summary>A status and a body to send.</summary>
	class Reply
	{
		public int Status = 200;
		public string Body = "";
		public string ContentType = "application/json";
		public static Reply Json(JToken json) { return new Reply { Body = json.ToString(Formatting.None) }; }
		public static Reply Status404 { get { return new Reply { Status = 404, Body = "{\"error\":\"not found\"}" }; } }
		public static Reply Bad(string why) { return new Reply { Status = 400, Body = new JObject { ["error"] = why }.ToString(Formatting.None) }; }
	}

	static readonly object gate = new object();
	static readonly List<Request> posted = new List<Request>();
	static readonly Dictionary<string, string> cdn = new Dictionary<string, string>();
	static readonly List<JObject> analytics = new List<JObject>();
	static HttpListener listener;

	/// <summary>The server's base URL, e.g. "http://127.0.0.1:41234", once started.</summary>
	public static string Url { get; private set; }

	/// <summary>The cross-promo banners CrossFetch answers (the "data.banners" array the game parses).</summary>
	public static JArray XPromoBanners = new JArray();

	/// <summary>Starts the server once (later calls do nothing) and points GAME_SERVER_URL at it.</summary>
	public static string Start()
	{
		lock (gate)
		{
			if (listener == null)
			{
				for (int attempt = 0; listener == null; attempt++)
				{
					var probe = new TcpListener(IPAddress.Loopback, 0);
					probe.Start();
					int port = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
					var candidate = new HttpListener();
					candidate.Prefixes.Add("http://127.0.0.1:" + port + "/");
					try
					{
						candidate.Start();
						listener = candidate;
						Url = "http://127.0.0.1:" + port;
					}
					catch (HttpListenerException)
					{
						if (attempt >= 10) throw;
					}
				}
				var loop = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
				loop.Start();
			}
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", Url);
			return Url;
		}
	}

	/// <summary>Every request received so far, oldest first.</summary>
	public static List<Request> Posted
	{
		get { lock (gate) return new List<Request>(posted); }
	}

	/// <summary>The requests whose path contains the given part, e.g. "/leaderboard/v1/Ranks".</summary>
	public static List<Request> PostedTo(string pathPart)
	{
		lock (gate) return posted.Where(r => r.Path.Contains(pathPart)).ToList();
	}

	/// <summary>The analytics packets received (decoded from their base64 "data"), each with its project as "_project".</summary>
	public static List<JObject> Analytics
	{
		get { lock (gate) return analytics.Select(a => (JObject)a.DeepClone()).ToList(); }
	}

	/// <summary>Puts a file on the content server, as a PUT to {cdn}/{path} does (e.g. "nagging/config.json").</summary>
	public static void SetCdnFile(string path, string content)
	{
		lock (gate) cdn[path.TrimStart('/')] = content;
	}

	/// <summary>Forgets all that was kept: requests, files, leaderboards, CIL documents, quest progress, banners.</summary>
	public static void Clear()
	{
		lock (gate)
		{
			posted.Clear();
			cdn.Clear();
			analytics.Clear();
			XPromoBanners = new JArray();
			ClearLeaderboards();
			ClearCil();
			ClearQuests();
		}
	}

	static void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception) { return; }
			ThreadPool.QueueUserWorkItem(_ => Handle(context));
		}
	}

	static void Handle(HttpListenerContext context)
	{
		var request = new Request { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath };
		Reply reply;
		try
		{
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				request.Body = reader.ReadToEnd();
			string query = context.Request.Url.Query.TrimStart('?');
			request.Fields = ParseForm(request.Method == "GET" ? query : request.Body);
			lock (gate)
			{
				reply = Route(request, query);
				request.Status = reply.Status;
				request.Answer = reply.Body;
				posted.Add(request);
			}
		}
		catch (Exception e)
		{
			reply = new Reply { Status = 500, Body = new JObject { ["error"] = e.Message }.ToString(Formatting.None) };
		}
		try
		{
			var bytes = Encoding.UTF8.GetBytes(reply.Body);
			context.Response.StatusCode = reply.Status;
			context.Response.ContentType = reply.ContentType;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.OutputStream.Close();
		}
		catch (Exception) { }
	}

	static Reply Route(Request r, string query)
	{
		Match m;
		if (r.Method == "POST" && (m = Regex.Match(r.Path, @"/leaderboard/v(\d+)/(\w+)$")).Success)
			return Leaderboard(int.Parse(m.Groups[1].Value), m.Groups[2].Value, r.Fields);
		if (r.Method == "POST" && Regex.IsMatch(r.Path, @"/cil3/v1/User$"))
			return CilUser(r.Fields);
		if (r.Method == "POST" && (m = Regex.Match(r.Path, @"/quests/v(\d+)/(\w+)$")).Success)
			return Quests(m.Groups[2].Value, r.Fields);
		if (r.Method == "POST" && r.Path.EndsWith("/CrossFetch"))
			return CrossFetch(r.Fields);
		if ((m = Regex.Match(r.Path, @"/cdn/(.+)$")).Success)
		{
			string path = Uri.UnescapeDataString(m.Groups[1].Value);
			if (r.Method == "PUT" || r.Method == "POST") { cdn[path] = r.Body; return Reply.Json(new JObject { ["stored"] = path }); }
			string file;
			if (r.Method == "GET" && cdn.TryGetValue(path, out file)) return new Reply { Body = file };
			return Reply.Status404;
		}
		if (r.Method == "GET" && (m = Regex.Match(r.Path, @"/analytics/([^/]+)$")).Success)
			return AnalyticsPacket(m.Groups[1].Value, query);
		if (r.Method == "POST" && Regex.IsMatch(r.Path, @"/loggly/inputs/[^/]+/tag/[^/]*/?$"))
			return Reply.Json(new JObject { ["response"] = "ok" });
		return Reply.Status404;
	}

	static Reply CrossFetch(Dictionary<string, string> fields)
	{
		var data = new JObject { ["banners"] = XPromoBanners.DeepClone(), ["baseUrls"] = new JArray("//" + new Uri(Url).Authority + "/cdn/") };
		string hash = Hash(data.ToString(Formatting.None));
		string sent;
		if (fields.TryGetValue("req_hash", out sent) && sent == hash) return new Reply { Status = 304 };
		return Reply.Json(new JObject { ["data"] = data, ["hash"] = hash });
	}

	static Reply AnalyticsPacket(string project, string query)
	{
		// The raw query: base64 may hold '+', which form decoding would turn into a space.
		string data = query.Split('&').Where(p => p.StartsWith("data=")).Select(p => Uri.UnescapeDataString(p.Substring(5))).FirstOrDefault();
		if (data == null) return Reply.Bad("no data");
		JObject packet;
		try { packet = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(data))); }
		catch (Exception) { return Reply.Bad("data is not base64 JSON"); }
		packet["_project"] = project;
		analytics.Add(packet);
		return Reply.Json(new JObject { ["status"] = "ok" });
	}

	// ---- helpers shared by the routes ----

	static Dictionary<string, string> ParseForm(string text)
	{
		var fields = new Dictionary<string, string>();
		if (string.IsNullOrEmpty(text) || text.TrimStart().StartsWith("{")) return fields;
		foreach (var pair in text.Split('&'))
		{
			if (pair.Length == 0) continue;
			int eq = pair.IndexOf('=');
			string key = Decode(eq < 0 ? pair : pair.Substring(0, eq));
			fields[key] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
		}
		return fields;
	}

	static string Decode(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

	static string Field(Dictionary<string, string> fields, string key, string otherwise = null)
	{
		string value;
		return fields.TryGetValue(key, out value) && value != null ? value : otherwise;
	}

	static int IntField(Dictionary<string, string> fields, string key)
	{
		int value;
		return int.TryParse(Field(fields, key), out value) ? value : 0;
	}

	static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

	static string Hash(string text)
	{
		using (var md5 = MD5.Create())
			return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
	}
}
