// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI): there is no device
// and no Java here, so every call is kept in Calls and answers nothing (default: null, 0, false), unless the
// device's answer is given in Answers (e.g. the install referrer; the player reads them from $GAME_DATA_DIR/device.json).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		/// <summary>Every call made on a Java object or class, as "class.method".</summary>
		public static readonly List<string> Calls = new List<string>();
		/// <summary>What the device answers to a call, by "class.method"; forgotten at an engine Reset.</summary>
		public static readonly Dictionary<string, object> Answers = new Dictionary<string, object>();
		readonly string className;

		static AndroidJavaObject() { Engine.OnReset += () => { Calls.Clear(); Answers.Clear(); }; }

		public AndroidJavaObject(string className, params object[] args) { this.className = className; Calls.Add(className + ".<init>"); }

		void Keep(string method) { Calls.Add(className + "." + method); }
		T Answer<T>(string method) { object a; Keep(method); return Answers.TryGetValue(className + "." + method, out a) ? (T)a : default(T); }
		public void Call(string methodName, params object[] args) { Keep(methodName); }
		public T Call<T>(string methodName, params object[] args) { Keep(methodName); return default(T); }
		public void CallStatic(string methodName, params object[] args) { Keep(methodName); }
		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName); }
		public T Get<T>(string fieldName) { Keep(fieldName); return default(T); }
		public T GetStatic<T>(string fieldName) { Keep(fieldName); return default(T); }
		public void Dispose() { }
		public override string ToString() { return className; }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
	}

	public static class AndroidJNIHelper
	{
		public static bool debug { get; set; }
	}
}
