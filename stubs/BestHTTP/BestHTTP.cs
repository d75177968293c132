// Stand-in for BestHTTP (the HTTP client asset): real HTTP to the request's URL through System.Net.Http,
// sent on a worker task; as in BestHTTP the callback runs on the main thread, here on the engine
// stand-in's first frame after the answer is in, never the frame of the request; the app's end (Engine.Reset)
// waits for the requests still out, so the server has them all before the next start. Only the members the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BestHTTP.Authentication;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch, Merge, Options }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public sealed class HTTPProxy
	{
		public HTTPProxy(Uri address, Credentials credentials = null, bool isTransparent = true) { Address = address; Credentials = credentials; IsTransparent = isTransparent; }
		public Uri Address { get; private set; }
		public Credentials Credentials { get; private set; }
		public bool IsTransparent { get; private set; }
	}

	public static class HTTPManager
	{
		static readonly object gate = new object();
		static readonly List<KeyValuePair<int, Action>> finished = new List<KeyValuePair<int, Action>>();
		static readonly List<KeyValuePair<int, Task>> unwaited = new List<KeyValuePair<int, Task>>();
		static HttpClient client;
		static HTTPProxy clientProxy;
		static bool hooked;

		public static HTTPProxy Proxy { get; set; }

		/// <summary>Hooks the callbacks onto the frame loop (BestHTTP's own update).</summary>
		public static void Setup()
		{
			lock (gate)
			{
				if (hooked) return;
				hooked = true;
			}
			UnityEngine.Engine.OnFrame += OnUpdate;
			UnityEngine.Engine.OnReset += () =>
			{
				Task[] outstanding;
				lock (gate) outstanding = unwaited.Select(u => u.Value).ToArray();
				Task.WaitAll(outstanding);
				lock (gate) { finished.Clear(); unwaited.Clear(); }
			};
		}

		internal static HttpClient Client
		{
			get
			{
				lock (gate)
				{
					if (client == null || clientProxy != Proxy)
					{
						var handler = new HttpClientHandler();
						if (Proxy != null) { handler.Proxy = new WebProxy(Proxy.Address); handler.UseProxy = true; }
						client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(60) };
						clientProxy = Proxy;
					}
					return client;
				}
			}
		}

		internal static void Finished(int frame, Action callback) { Setup(); lock (gate) finished.Add(new KeyValuePair<int, Action>(frame, callback)); }
		internal static void Sending(int frame, Task sending) { lock (gate) unwaited.Add(new KeyValuePair<int, Task>(frame, sending)); }

		public static void OnUpdate()
		{
			// A device's frames last real time, so a quick answer is in a frame later; the fixed-step loop runs
			// far faster, so the first update after the frame of a send waits for its answer (the client's timeout
			// ends a request that gets none), and runs repeat however slow the machine.
			int frame = UnityEngine.Time.frameCount;
			Task[] pending;
			lock (gate) { pending = unwaited.Where(u => u.Key < frame).Select(u => u.Value).ToArray(); unwaited.RemoveAll(u => u.Key < frame); }
			if (pending.Length > 0) Task.WaitAll(pending);
			while (true)
			{
				Action next;
				lock (gate)
				{
					int i = finished.FindIndex(f => f.Key < frame);
					if (i < 0) return;
					next = finished[i].Value;
					finished.RemoveAt(i);
				}
				try { next(); }
				catch (Exception e) { UnityEngine.Debug.LogException(e); }
			}
		}
	}

	public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

	public sealed class HTTPRequest
	{
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null) { }
		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }
		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri; MethodType = methodType; Callback = callback;
		}

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; set; }
		public OnRequestFinishedDelegate Callback { get; set; }
		public byte[] RawData { get; set; }
		public HTTPRequestStates State { get; private set; }
		public HTTPResponse Response { get; private set; }
		public Exception Exception { get; private set; }

		public void SetHeader(string name, string value) { headers[name] = value; }
		public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }

		public HTTPRequest Send()
		{
			HTTPManager.Setup();
			int frame = UnityEngine.Time.frameCount;
			State = HTTPRequestStates.Processing;
			var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
			if (RawData != null) message.Content = new ByteArrayContent(RawData);
			else if (fields.Count > 0) message.Content = new FormUrlEncodedContent(fields);
			foreach (var h in headers)
				if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
					message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			HTTPManager.Sending(frame, Task.Run(async () =>
			{
				try
				{
					using (var answer = await HTTPManager.Client.SendAsync(message))
					{
						var data = await answer.Content.ReadAsByteArrayAsync();
						Response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, data);
						State = HTTPRequestStates.Finished;
					}
				}
				catch (Exception e)
				{
					Exception = e;
					State = e is TaskCanceledException ? HTTPRequestStates.TimedOut : HTTPRequestStates.Error;
				}
				HTTPManager.Finished(frame, () => { if (Callback != null) Callback(this, Response); });
			}));
			return this;
		}
	}

	public sealed class HTTPResponse
	{
		internal HTTPResponse(int statusCode, string message, byte[] data) { StatusCode = statusCode; Message = message; Data = data; }
		public int StatusCode { get; private set; }
		public string Message { get; private set; }
		public byte[] Data { get; private set; }
		public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }
		public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300 || StatusCode == 304; } }
	}
}

namespace BestHTTP.Authentication
{
	public sealed class Credentials
	{
		public Credentials(string userName, string password) { UserName = userName; Password = password; }
		public string UserName { get; private set; }
		public string Password { get; private set; }
	}
}
