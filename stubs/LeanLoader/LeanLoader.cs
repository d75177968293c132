// Stand-in for LeanLoader (the loader asset with LLOptions and LeanJSON): real HTTP to the URL through
// System.Net.Http on a worker task; the answer is handed to the onLoad callback on the engine stand-in's
// first frame after it is in, never the frame of the request, as JSON (LeanJSON, built on Newtonsoft.Json) or as a texture, or the error to onError;
// the app's end (Engine.Reset) waits for the loads still out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class LLOptions
{
	internal Action<LeanJSON> onLoadJson;
	internal Action<Texture2D> onLoadTexture;
	internal Action<string> onError;
	internal bool useCache;

	public LLOptions setOnLoad(Action<LeanJSON> onLoad) { onLoadJson = onLoad; return this; }
	public LLOptions setOnLoad(Action<Texture2D> onLoad) { onLoadTexture = onLoad; return this; }
	public LLOptions setOnError(Action<string> onError) { this.onError = onError; return this; }
	public LLOptions setUseCache(bool useCache) { this.useCache = useCache; return this; }
}

/// <summary>A loaded JSON object: Object(key) is the nested object under key, its values as strings.</summary>
public class LeanJSON
{
	readonly JObject root;
	public LeanJSON(string text) { root = JObject.Parse(text); }
	public object Object(string key)
	{
		var o = root[key] as JObject;
		return o == null ? null : o.Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Newtonsoft.Json.Formatting.None));
	}
	public string String(string key) { var v = root[key]; return v == null ? null : (string)v; }
	public override string ToString() { return root.ToString(Newtonsoft.Json.Formatting.None); }
}

public static class LeanLoader
{
	static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
	static readonly Dictionary<string, byte[]> cache = new Dictionary<string, byte[]>();
	static readonly List<KeyValuePair<int, Action>> finished = new List<KeyValuePair<int, Action>>();
	static readonly List<KeyValuePair<int, Task>> unwaited = new List<KeyValuePair<int, Task>>();
	static bool hooked;

	static void Hook()
	{
		lock (finished)
		{
			if (hooked) return;
			hooked = true;
		}
		Engine.OnFrame += () =>
		{
			// A device's frames last real time, so a quick answer is in a frame later; the fixed-step loop runs
			// far faster, so the first frame after the frame of a load waits for its answer (the client's timeout
			// ends a load that gets none), and runs repeat however slow the machine.
			int frame = Time.frameCount;
			Task[] pending;
			lock (finished) { pending = unwaited.Where(u => u.Key < frame).Select(u => u.Value).ToArray(); unwaited.RemoveAll(u => u.Key < frame); }
			if (pending.Length > 0) Task.WaitAll(pending);
			List<Action> ready;
			lock (finished) { ready = finished.Where(f => f.Key < frame).Select(f => f.Value).ToList(); finished.RemoveAll(f => f.Key < frame); }
			foreach (var a in ready)
			{
				try { a(); } catch (Exception e) { Debug.LogException(e); }
			}
		};
		Engine.OnReset += () =>
		{
			Task[] outstanding;
			lock (finished) outstanding = unwaited.Select(u => u.Value).ToArray();
			Task.WaitAll(outstanding);
			lock (finished) { finished.Clear(); unwaited.Clear(); }
			lock (cache) cache.Clear();
		};
	}

	public static void load(string url, LLOptions options)
	{
		Hook();
		int frame = Time.frameCount;
		byte[] cached = null;
		if (options.useCache) lock (cache) cache.TryGetValue(url, out cached);
		if (cached != null) { Deliver(frame, url, cached, null, options); return; }
		var sending = Task.Run(async () =>
		{
			try
			{
				using (var answer = await client.GetAsync(url))
				{
					var data = await answer.Content.ReadAsByteArrayAsync();
					if (!answer.IsSuccessStatusCode) { Deliver(frame, url, null, (int)answer.StatusCode + " " + answer.ReasonPhrase, options); return; }
					if (options.useCache) lock (cache) cache[url] = data;
					Deliver(frame, url, data, null, options);
				}
			}
			catch (Exception e) { Deliver(frame, url, null, e.InnerException != null ? e.InnerException.Message : e.Message, options); }
		});
		lock (finished) unwaited.Add(new KeyValuePair<int, Task>(frame, sending));
	}

	static void Deliver(int frame, string url, byte[] data, string error, LLOptions options)
	{
		Action a = () =>
		{
			if (error != null) { if (options.onError != null) options.onError(error); return; }
			if (options.onLoadJson != null)
			{
				LeanJSON json;
				try { json = new LeanJSON(Encoding.UTF8.GetString(data)); }
				catch (Exception e) { if (options.onError != null) options.onError("Not JSON: " + e.Message); return; }
				options.onLoadJson(json);
			}
			if (options.onLoadTexture != null)
			{
				var tex = new Texture2D();
				tex.name = url;
				if (!tex.LoadImage(data)) { if (options.onError != null) options.onError("Not an image"); return; }
				options.onLoadTexture(tex);
			}
		};
		lock (finished) finished.Add(new KeyValuePair<int, Action>(frame, a));
	}
}
