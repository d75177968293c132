// Stand-in for the game's servers (not a library): the leaderboard, CIL (cloud save), quests and
// cross-promo APIs, the content server (CDN: the nagging/version file, the banners' images), the analytics
// endpoint and the Loggly crash log. A plain HTTP server (System.Net.HttpListener) on 127.0.0.1 at a free
// port, and the same routes over HTTPS on a second port (the banners' images are fetched with "https:");
// Start() sets GAME_SERVER_URL for the process, so the game's URL settings (ConfigUrls) point at it.
// It keeps what was posted and answers from it, in the form the game's parsers read; its state (leaderboards,
// CIL documents, quest progress) is kept in $GAME_DATA_DIR/server-state.json, read again by Start(), so a
// second start finds it. The content a user gives it is files under $GAME_DATA_DIR/server/: a GET of a path
// answers the file at server/{path}; an unknown route answers 404. Routes are matched by their tail,
// whatever base path the settings give:
//   POST .../leaderboard/v{n}/UserData|Ranks|DeleteUser|MoveToLdb   (GameServer.Leaderboards.cs)
//   POST .../cil3/v1/User                                            (GameServer.Cil.cs)
//   POST .../quests/v{n}/Get|Update|Accept|Claim|Reset               (GameServer.Quests.cs)
//   POST .../CrossFetch          the campaigns of the file server/{path} ({"banners": [...]}, none without
//                                it), with baseUrls pointing at server/cdn/ over HTTPS; 304 when req_hash is current
//   GET  .../analytics/{project}?data=BASE64   the decoded events are kept (Analytics)
//   POST .../loggly/inputs/{token}/tag/{tags}/ the crash log is kept
// Posted lists every request with its fields and the answer; Clear() forgets all that was kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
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
		/// <summary>The bytes of a served file (else Body is sent).</summary>
		public byte[] Data;
		public static Reply Json(JToken json) { return new Reply { Body = json.ToString(Formatting.None) }; }
		public static Reply Status404 { get { return new Reply { Status = 404, Body = "{\"error\":\"not found\"}" }; } }
		public static Reply Bad(string why) { return new Reply { Status = 400, Body = new JObject { ["error"] = why }.ToString(Formatting.None) }; }
	}

	static readonly object gate = new object();
	static readonly List<Request> posted = new List<Request>();
	static readonly List<JObject> analytics = new List<JObject>();
	static HttpListener listener;
	static TcpListener secureListener;
	static X509Certificate2 certificate;

	/// <summary>The server's base URL, e.g. "http://127.0.0.1:41234", once started.</summary>
	public static string Url { get; private set; }

	/// <summary>The same server over HTTPS, e.g. "https://127.0.0.1:41235".</summary>
	public static string SecureUrl { get; private set; }

	/// <summary>Whether the certificate is this server's own (the HTTP clients' stand-ins trust it, as a device trusts the real servers').</summary>
	public static bool IsOwnCertificate(X509Certificate presented)
	{
		return presented != null && certificate != null && presented.GetCertHashString() == certificate.GetCertHashString();
	}

	/// <summary>The folder of the content a user gives the server: a GET of a path answers the file server/{path}.</summary>
	public static string ContentFolder { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "server"); } }

	static string StateFile { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "server-state.json"); } }

	/// <summary>Starts the server once, points GAME_SERVER_URL at it and reads the state kept under GAME_DATA_DIR.</summary>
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

				certificate = SelfSignedCertificate();
				secureListener = new TcpListener(IPAddress.Loopback, 0);
				secureListener.Start();
				SecureUrl = "https://127.0.0.1:" + ((IPEndPoint)secureListener.LocalEndpoint).Port;
				var secureLoop = new Thread(ServeSecure) { IsBackground = true, Name = "GameServer https" };
				secureLoop.Start();
			}
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", Url);
			LoadState();
			return Url;
		}
	}

	static X509Certificate2 SelfSignedCertificate()
	{
		using (var rsa = RSA.Create(2048))
		{
			var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			var names = new SubjectAlternativeNameBuilder();
			names.AddIpAddress(IPAddress.Loopback);
			request.CertificateExtensions.Add(names.Build());
			using (var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
				return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
		}
	}

	/// <summary>The kept state, as written to server-state.json.</summary>
	class State
	{
		public Dictionary<string, Board> Boards;
		public Dictionary<string, LeaderboardUser> LeaderboardUsers;
		public List<CilUserDocument> CilDocuments;
		public Dictionary<string, Dictionary<string, QuestProgress>> QuestProgress;
	}

	static void LoadState()
	{
		boards.Clear();
		leaderboardUsers.Clear();
		cilDocuments.Clear();
		questProgress.Clear();
		if (!File.Exists(StateFile)) return;
		var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(StateFile));
		foreach (var pair in state.Boards) boards[pair.Key] = pair.Value;
		foreach (var pair in state.LeaderboardUsers) leaderboardUsers[pair.Key] = pair.Value;
		cilDocuments.AddRange(state.CilDocuments);
		foreach (var pair in state.QuestProgress) questProgress[pair.Key] = pair.Value;
	}

	/// <summary>Writes the state after a call that may change it.</summary>
	static Reply Kept(Reply reply)
	{
		var state = new State { Boards = boards, LeaderboardUsers = leaderboardUsers, CilDocuments = cilDocuments, QuestProgress = questProgress };
		File.WriteAllText(StateFile, JsonConvert.SerializeObject(state, Formatting.Indented));
		return reply;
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

	/// <summary>Forgets all that was kept in memory: requests, analytics, leaderboards, CIL documents, quest progress.</summary>
	public static void Clear()
	{
		lock (gate)
		{
			posted.Clear();
			analytics.Clear();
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
		string body;
		using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			body = reader.ReadToEnd();
		var reply = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Url.Query.TrimStart('?'), body);
		try
		{
			var bytes = reply.Data ?? Encoding.UTF8.GetBytes(reply.Body);
			context.Response.StatusCode = reply.Status;
			context.Response.ContentType = reply.ContentType;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.OutputStream.Close();
		}
		catch (Exception) { }
	}

	/// <summary>Answers one request (from either listener) and keeps it in Posted.</summary>
	static Reply Answer(string method, string path, string query, string body)
	{
		var request = new Request { Method = method, Path = path, Body = body };
		Reply reply;
		try
		{
			request.Fields = ParseForm(method == "GET" ? query : body);
			lock (gate)
			{
				reply = Route(request, query);
				request.Status = reply.Status;
				request.Answer = reply.Data != null ? "(" + reply.Data.Length + " bytes)" : reply.Body;
				posted.Add(request);
			}
		}
		catch (Exception e)
		{
			reply = new Reply { Status = 500, Body = new JObject { ["error"] = e.Message }.ToString(Formatting.None) };
		}
		return reply;
	}

	static void ServeSecure()
	{
		while (true)
		{
			TcpClient client;
			try { client = secureListener.AcceptTcpClient(); }
			catch (Exception) { return; }
			ThreadPool.QueueUserWorkItem(_ => HandleSecure(client));
		}
	}

	/// <summary>One HTTP/1.1 exchange over TLS: the request line, the headers, a Content-Length body; the answer closes the connection.</summary>
	static void HandleSecure(TcpClient client)
	{
		try
		{
			using (client)
			using (var tls = new SslStream(client.GetStream()))
			{
				tls.AuthenticateAsServer(certificate);
				var head = new List<string>();
				var line = new StringBuilder();
				while (true)
				{
					int b = tls.ReadByte();
					if (b < 0) return;
					if (b == '\n')
					{
						if (line.Length == 0) break;
						head.Add(line.ToString());
						line.Clear();
					}
					else if (b != '\r') line.Append((char)b);
				}
				var requestLine = head[0].Split(' ');
				int length = head.Skip(1).Where(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
					.Select(h => int.Parse(h.Substring(15).Trim())).FirstOrDefault();
				var content = new byte[length];
				for (int read = 0; read < length; )
				{
					int n = tls.Read(content, read, length - read);
					if (n <= 0) return;
					read += n;
				}
				var target = new Uri("https://127.0.0.1" + requestLine[1]);
				var reply = Answer(requestLine[0], target.AbsolutePath, target.Query.TrimStart('?'), Encoding.UTF8.GetString(content));
				var bytes = reply.Data ?? Encoding.UTF8.GetBytes(reply.Body);
				var header = "HTTP/1.1 " + reply.Status + " " + ((HttpStatusCode)reply.Status) + "\r\nContent-Type: " + reply.ContentType +
					"\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n";
				tls.Write(Encoding.ASCII.GetBytes(header));
				tls.Write(bytes);
				tls.Flush();
			}
		}
		catch (Exception) { }
	}

	static Reply Route(Request r, string query)
	{
		Match m;
		if (r.Method == "POST" && (m = Regex.Match(r.Path, @"/leaderboard/v(\d+)/(\w+)$")).Success)
			return Kept(Leaderboard(int.Parse(m.Groups[1].Value), m.Groups[2].Value, r.Fields));
		if (r.Method == "POST" && Regex.IsMatch(r.Path, @"/cil3/v1/User$"))
			return Kept(CilUser(r.Fields));
		if (r.Method == "POST" && (m = Regex.Match(r.Path, @"/quests/v(\d+)/(\w+)$")).Success)
			return Kept(Quests(m.Groups[2].Value, r.Fields));
		if (r.Method == "POST" && r.Path.EndsWith("/CrossFetch"))
			return CrossFetch(r.Path, r.Fields);
		if (r.Method == "GET" && (m = Regex.Match(r.Path, @"/analytics/([^/]+)$")).Success)
			return AnalyticsPacket(m.Groups[1].Value, query);
		if (r.Method == "POST" && Regex.IsMatch(r.Path, @"/loggly/inputs/[^/]+/tag/[^/]*/?$"))
			return Reply.Json(new JObject { ["response"] = "ok" });
		string file = ContentFile(r.Path);
		if (r.Method == "GET" && File.Exists(file))
			return new Reply { Data = File.ReadAllBytes(file), ContentType = file.EndsWith(".json") ? "application/json" : "application/octet-stream" };
		return Reply.Status404;
	}

	/// <summary>The file a user placed for a URL path: server/{path}.</summary>
	static string ContentFile(string urlPath)
	{
		return Path.Combine(ContentFolder, Uri.UnescapeDataString(urlPath).TrimStart('/'));
	}

	static Reply CrossFetch(string path, Dictionary<string, string> fields)
	{
		string file = ContentFile(path);
		var data = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject { ["banners"] = new JArray() };
		data["baseUrls"] = new JArray("//" + new Uri(SecureUrl).Authority + "/cdn/");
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
