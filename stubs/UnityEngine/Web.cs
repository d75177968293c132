// Stand-in for Unity's WWW and WWWForm: real HTTP to the URL given, through System.Net.Http, on a worker
// task; the WWW is a yield instruction that the frame loop waits on until the answer is in, which is never
// the frame of the request (as on a network: the answer is in on a later frame). The app's end (Engine.Reset)
// waits for the requests still out, so the server has them all before the next start. As in Unity:
// a form or body makes a POST, else a GET; responseHeaders has the upper-cased headers and "STATUS"
// ("HTTP/1.1 200 OK"); error is null on success, else the status line or the network error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		// The game-server stand-in's own certificate (its HTTPS content server) is trusted, as a device trusts the real servers'.
		static readonly HttpClient client = new HttpClient(new HttpClientHandler
		{
			ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None || global::GameServer.IsOwnCertificate(certificate)
		}) { Timeout = TimeSpan.FromSeconds(30) };

		static readonly List<WWW> sending = new List<WWW>();

		static WWW()
		{
			Engine.OnReset += () =>
			{
				WWW[] outstanding;
				lock (sending) outstanding = sending.ToArray();
				foreach (var www in outstanding) www.answered.Wait();
			};
		}

		volatile bool done;
		bool waited;
		readonly int requestFrame = Time.frameCount;
		readonly System.Threading.ManualResetEventSlim answered = new System.Threading.ManualResetEventSlim();
		byte[] body = new byte[0];
		string failure;
		Dictionary<string, string> headers = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data, form == null ? null : form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			HttpRequestMessage request;
			try
			{
				request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var h in headers)
					{
						if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
			}
			catch (Exception e)
			{
				failure = e.Message;
				done = true;
				return;
			}
			lock (sending) sending.Add(this);
			Task.Run(() => Send(request));
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (var response = await client.SendAsync(request))
				{
					var read = await response.Content.ReadAsByteArrayAsync();
					var h = new Dictionary<string, string>();
					foreach (var pair in response.Headers.Concat(response.Content.Headers)) h[pair.Key.ToUpperInvariant()] = string.Join(", ", pair.Value);
					var status = "HTTP/" + response.Version.Major + "." + response.Version.Minor + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					h["STATUS"] = status;
					body = read;
					headers = h;
					if ((int)response.StatusCode >= 400) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				failure = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			finally { done = true; answered.Set(); lock (sending) sending.Remove(this); }
		}

		public string url { get; private set; }
		// On a device a frame lasts real time, so a quick answer is in a frame later; the fixed-step loop runs far
		// faster, so the first look at a WWW after the frame of its request blocks for the answer (the client's
		// timeout ends a request that gets none), and runs repeat however slow the machine.
		bool Arrived()
		{
			if (Time.frameCount == requestFrame) return false;
			if (!done && !waited) { waited = true; answered.Wait(); }
			return done;
		}

		public bool isDone { get { return Arrived(); } }
		public float progress { get { return Arrived() ? 1f : 0f; } }
		public override bool keepWaiting { get { return !Arrived(); } }
		public string error { get { return Arrived() ? failure : null; } }
		public byte[] bytes { get { return Arrived() ? body : new byte[0]; } }
		public int bytesDownloaded { get { return bytes.Length; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Dictionary<string, string> responseHeaders { get { return Arrived() ? headers : new Dictionary<string, string>(); } }
		public Texture2D texture
		{
			get { var t = new Texture2D(); t.LoadImage(bytes); t.name = url; return t; }
		}
		public void Dispose() { }
	}
}
