// Stand-in for Unity's static services: Debug (to standard error), Time (the fixed-step clock),
// Application (persistentDataPath from GAME_DATA_DIR, default ./data), PlayerPrefs (kept in a file there),
// Screen, Input (keys, and the TV remote's touch surface for the arrows), QualitySettings, SystemInfo, JsonUtility (on Newtonsoft.Json), CrashReport, and the
// attributes, interfaces and exception the game uses.
// Not Unity: the plain part the game calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// This is always true here; in Unity it is true only in the editor and in development
		/// builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }
		public static void Log(object message) { Console.Error.WriteLine(message); Application.RaiseLog("" + message, LogType.Log); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); Application.RaiseLog("" + message, LogType.Warning); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Engine.LogError("" + message); Console.Error.WriteLine("Error: " + message); Application.RaiseLog("" + message, LogType.Error); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception exception) { Engine.LogError(exception.ToString()); Console.Error.WriteLine("Exception: " + exception); Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, LogType.Exception); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void Assert(bool condition, object message = null) { if (!condition) LogError("Assertion failed " + message); }
		public static void DrawLine(Vector3 a, Vector3 b, Color c = default(Color), float d = 0f) { }
		public static void Break() { }
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		/// <summary>
		/// timeScale is stored but Advance never applies it, so time and deltaTime do not scale as
		/// Unity's do, and the unscaled and realtime values equal time. timeSinceLevelLoad also
		/// does not restart on a scene load as Unity's does.
		/// </summary>
		public static float unscaledTime { get { return time; } }
		public static float unscaledDeltaTime { get { return deltaTime; } }
		public static float realtimeSinceStartup { get { return time; } }
		public static float timeSinceLevelLoad { get { return time; } }
		public static float fixedDeltaTime { get; set; } = Engine.TimeStep;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		internal static void Advance(float step) { deltaTime = step; time += step; frameCount++; }
		internal static void Reset() { time = 0; deltaTime = 0; frameCount = 0; timeScale = 1f; Random.Reset(); }
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer, tvOS }
	public enum SystemLanguage { English, German, French, Spanish, Italian, Portuguese, Russian, Japanese, Chinese, Korean, Dutch, Polish, Turkish, Swedish, Unknown }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				var dir = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? "./data");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		public static string temporaryCachePath { get { return Path.GetTempPath(); } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return true; } }
		/// <summary>
		/// This and its neighbours report a fixed Android phone with English as the language,
		/// whatever machine runs the program, where Unity reports the real device.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static string version { get { return "1.0.0"; } }
		public static string identifier { get { return "com.jalbelio.solitaire"; } }
		public static string bundleIdentifier { get { return identifier; } }
		public static string productName { get { return "Solitaire"; } }
		public static string unityVersion { get { return "stand-in"; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		/// <summary>The URLs the game asked the device to open.</summary>
		public static readonly List<string> OpenedUrls = new List<string>();
		public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }
		public static bool QuitRequested { get; private set; }
		/// <summary>
		/// The request is only recorded in QuitRequested and nothing closes, where Unity's player
		/// quits.
		/// </summary>
		public static void Quit() { QuitRequested = true; }
		/// <summary>Raised for every Debug message, as Unity does (message, stack trace, type).</summary>
		public static event LogCallback logMessageReceived;
		[ThreadStatic] static bool raising;
		/// <summary>Tells the handlers, on the main thread only, as Unity does; a message logged by a handler itself is not sent again.</summary>
		internal static void RaiseLog(string message, LogType type)
		{
			var handler = logMessageReceived;
			if (handler == null || raising || System.Threading.Thread.CurrentThread.ManagedThreadId != Engine.MainThreadId) return;
			raising = true;
			try { handler(message, Environment.StackTrace, type); }
			finally { raising = false; }
		}
		/// <summary>The screenshots the game asked for (file names); nothing is drawn, so no file is written.</summary>
		public static readonly List<string> Screenshots = new List<string>();
		public static void CaptureScreenshot(string filename) { Screenshots.Add(filename); }
		internal static void ResetStandIn() { Screenshots.Clear(); OpenedUrls.Clear(); QuitRequested = false; CrashReport.RemoveAll(); AudioListener.volume = 1f; }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }
	public delegate void LogCallback(string condition, string stackTrace, LogType type);

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

	public static class Screen
	{
		/// <summary>
		/// These report a fixed portrait 1080 by 1920 screen at 320 dpi, where Unity reports the
		/// real display.
		/// </summary>
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static float dpi { get { return 320; } }
		public static int sleepTimeout { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
	}

	/// <summary>
	/// Values run in order here, so casts to int differ from Unity's (where Escape is 27 and
	/// JoystickButton0 is 330); only JoystickButton14 at 344 and JoystickButton15 match.
	/// </summary>
	public enum KeyCode { None, Escape, Return, Space, Backspace, Tab, UpArrow, DownArrow, LeftArrow, RightArrow, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, F1, F2, F3, F4, F5, Menu, LeftAlt, RightAlt, Mouse0, Mouse1, JoystickButton0, JoystickButton14 = 344, JoystickButton15 }

	/// <summary>Keys are pressed for one frame by the player (Press); the mouse is never down.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		static int pressedFrame = -1;
		static Vector2 swipe;
		static int swipeFrame = -1;
		static Input() { Engine.OnReset += () => { pressedFrame = -1; swipeFrame = -1; }; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static int touchCount { get { return touches.Length; } }
		/// <summary>No finger is ever on the screen (taps come through the event system, Tap.Send), but the TV remote's
		/// touch surface, which Unity reports as touches: an arrow pressed is a swipe across it that way, down on the
		/// press's frame, moved the next one, up the one after.</summary>
		public static Touch[] touches
		{
			get
			{
				int frame = Time.frameCount - swipeFrame;
				if (swipeFrame < 0 || frame < 0 || frame > 2) return new Touch[0];
				return new[] { new Touch { phase = frame == 0 ? TouchPhase.Began : frame == 1 ? TouchPhase.Moved : TouchPhase.Ended,
					deltaPosition = frame == 1 ? swipe : Vector2.zero, deltaTime = Time.deltaTime, tapCount = 1 } };
			}
		}
		/// <summary>
		/// This throws for every index, even while touches holds the remote's swipe, where Unity's
		/// GetTouch(0) returns that touch whenever touchCount is above zero.
		/// </summary>
		public static Touch GetTouch(int index) { throw new ArgumentOutOfRangeException("index", "no touch"); }
		public static Vector3 mousePosition { get; set; }
		/// <summary>
		/// The key counts as down on the next frame: at frameCount 10, pressedFrame becomes 11 and
		/// GetKeyDown is true only at frame 11. Presses before then join the set; one on a later
		/// frame clears it first.
		/// </summary>
		public static void Press(KeyCode key)
		{
			if (pressedFrame != Time.frameCount + 1) pressed.Clear();
			pressed.Add(key);
			pressedFrame = Time.frameCount + 1;
			var arrows = new Dictionary<KeyCode, Vector2> { { KeyCode.RightArrow, new Vector2(300, 0) }, { KeyCode.LeftArrow, new Vector2(-300, 0) }, { KeyCode.UpArrow, new Vector2(0, 300) }, { KeyCode.DownArrow, new Vector2(0, -300) } };
			if (arrows.TryGetValue(key, out swipe)) swipeFrame = pressedFrame;
		}
		public static bool GetKeyDown(KeyCode key) { return pressedFrame == Time.frameCount && pressed.Contains(key); }
		/// <summary>
		/// GetKeyUp and GetKey give the same answer as GetKeyDown, true only on the press's frame;
		/// in Unity GetKeyUp is true on the release frame and GetKey on every frame the key is
		/// held.
		/// </summary>
		public static bool GetKeyUp(KeyCode key) { return GetKeyDown(key); }
		public static bool GetKey(KeyCode key) { return GetKeyDown(key); }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static bool GetMouseButton(int button) { return false; }
		/// <summary>
		/// Every axis and button name gives 0 or false here, where Unity reads the configured
		/// inputs.
		/// </summary>
		public static float GetAxis(string axis) { return 0f; }
		public static bool GetButtonDown(string button) { return false; }
		/// <summary>A new launch starts with no key pressed (frame numbers start again, so a kept press would come back).</summary>
		internal static void ResetStandIn() { pressed.Clear(); pressedFrame = -1; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
		public static int vSyncCount { get; set; }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return "stand-in-device"; } }
		public static string deviceModel { get { return "StandIn"; } }
		public static string deviceName { get { return "StandIn"; } }
		public static string operatingSystem { get { return "Android OS 10"; } }
		public static int systemMemorySize { get { return 4096; } }
	}

	/// <summary>PlayerPrefs kept as JSON in persistentDataPath/playerprefs.json, written on each change.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs == null || loadedFrom != FilePath) Reload();
				return prefs;
			}
		}

		internal static void Reload()
		{
			loadedFrom = FilePath;
			prefs = new Dictionary<string, object>();
			if (!File.Exists(loadedFrom)) return;
			var raw = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFrom));
			foreach (var kv in raw) prefs[kv.Key] = kv.Value is long l ? (object)(int)l : kv.Value is double d ? (object)(float)d : kv.Value;
		}

		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs)); }

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }

		public static void SetInt(string key, int value) { Prefs[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Prefs[key] = value; Save(); }
		public static void SetString(string key, string value) { Prefs[key] = value; Save(); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			object v;
			if (!Prefs.TryGetValue(key, out v)) return defaultValue;
			return v is int i ? i : v is float f ? (int)f : 0;
		}
		public static float GetFloat(string key, float defaultValue = 0f)
		{
			object v;
			if (!Prefs.TryGetValue(key, out v)) return defaultValue;
			return v is float f ? f : v is int i ? i : 0f;
		}
		public static string GetString(string key, string defaultValue = "")
		{
			object v;
			if (!Prefs.TryGetValue(key, out v)) return defaultValue;
			return v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture);
		}
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
		public UnityException(string message, Exception inner) : base(message, inner) { }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class SelectionBaseAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type t) { } public RequireComponent(Type a, Type b) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string name) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}

namespace UnityEngine
{
	/// <summary>Heard by the serializer stand-in: OnAfterDeserialize once an asset's or copy's fields are set.</summary>
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	/// <summary>Unity's JsonUtility: public and [SerializeField] fields only, no properties, through Newtonsoft.Json.</summary>
	public static class JsonUtility
	{
		class FieldsOnly : Newtonsoft.Json.Serialization.DefaultContractResolver
		{
			protected override List<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				var result = new List<Newtonsoft.Json.Serialization.JsonProperty>();
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
					{
						if (f.IsNotSerialized || (!f.IsPublic && !Attribute.IsDefined(f, typeof(SerializeField)))) continue;
						var p = CreateProperty(f, memberSerialization);
						p.Readable = p.Writable = true;
						result.Add(p);
					}
				return result;
			}
		}
		/// <summary>
		/// Unlike Unity's JsonUtility, Newtonsoft here also reads and writes dictionaries,
		/// top-level arrays and types without [Serializable].
		/// </summary>
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
		public static string ToJson(object obj) { return obj == null ? "" : JsonConvert.SerializeObject(obj, settings); }
		public static string ToJson(object obj, bool prettyPrint) { return obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings); }
		public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }
		public static object FromJson(string json, Type type) { return JsonConvert.DeserializeObject(json, type, settings); }
		public static void FromJsonOverwrite(string json, object target) { JsonConvert.PopulateObject(json, target, settings); }
	}

	/// <summary>Unity's crash reports of earlier runs: none on this machine, unless a test adds one.</summary>
	public sealed class CrashReport
	{
		static readonly List<CrashReport> all = new List<CrashReport>();
		public readonly DateTime time;
		public readonly string text;
		public CrashReport(string text) { this.text = text; time = DateTime.UtcNow; }
		public static CrashReport[] reports { get { return all.ToArray(); } }
		public static CrashReport lastReport { get { return all.Count == 0 ? null : all[all.Count - 1]; } }
		public static void Add(CrashReport report) { all.Add(report); }
		public static void RemoveAll() { all.Clear(); }
		public void Remove() { all.Remove(this); }
	}
}
