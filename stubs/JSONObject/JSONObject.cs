// Stand-in for JSONObject (Defective Studios' JSON class for Unity), built on Newtonsoft.Json: parses
// with it and writes with it. A node is null, a string (str), a number (n, i), a bool (b), an object
// (keys and list side by side) or an array (list). Only the members the game calls, and the few its
// callers' code around them needs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public double n;
	public bool useInt;
	public long i;
	public bool b;

	public JSONObject() { }
	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.OBJECT || t == Type.ARRAY) { list = new List<JSONObject>(); if (t == Type.OBJECT) keys = new List<string>(); }
	}
	public JSONObject(bool value) { type = Type.BOOL; b = value; }
	public JSONObject(float value) { type = Type.NUMBER; n = value; }
	public JSONObject(double value) { type = Type.NUMBER; n = value; }
	public JSONObject(int value) : this((long)value) { }
	public JSONObject(long value) { type = Type.NUMBER; n = value; i = value; useInt = true; }
	public JSONObject(Dictionary<string, string> dic) : this(Type.OBJECT)
	{
		foreach (var kv in dic) AddField(kv.Key, kv.Value);
	}
	public JSONObject(string json)
	{
		if (string.IsNullOrEmpty(json)) return;
		JToken token;
		try { token = JToken.Parse(json); }
		catch (JsonReaderException) { return; }
		CopyFrom(FromToken(token));
	}

	public static JSONObject Create() { return new JSONObject(); }
	public static JSONObject StringObject(string value) { return new JSONObject { type = Type.STRING, str = value }; }
	public static JSONObject nullJO { get { return new JSONObject(Type.NULL); } }
	public static JSONObject obj { get { return new JSONObject(Type.OBJECT); } }
	public static JSONObject arr { get { return new JSONObject(Type.ARRAY); } }

	void CopyFrom(JSONObject o) { type = o.type; list = o.list; keys = o.keys; str = o.str; n = o.n; i = o.i; useInt = o.useInt; b = o.b; }

	static JSONObject FromToken(JToken token)
	{
		switch (token.Type)
		{
			case JTokenType.Object:
				var o = new JSONObject(Type.OBJECT);
				foreach (var p in ((JObject)token).Properties()) o.AddField(p.Name, FromToken(p.Value));
				return o;
			case JTokenType.Array:
				var a = new JSONObject(Type.ARRAY);
				foreach (var item in (JArray)token) a.Add(FromToken(item));
				return a;
			case JTokenType.Integer: return new JSONObject((long)token);
			case JTokenType.Float: return new JSONObject((double)token);
			case JTokenType.Boolean: return new JSONObject((bool)token);
			case JTokenType.Null: case JTokenType.Undefined: return new JSONObject();
			default: return StringObject((string)token);
		}
	}

	JToken ToToken()
	{
		switch (type)
		{
			case Type.OBJECT:
				var o = new JObject();
				for (int k = 0; k < list.Count; k++) o[keys[k]] = list[k] == null ? JValue.CreateNull() : list[k].ToToken();
				return o;
			case Type.ARRAY: return new JArray(list.Select(x => x == null ? JValue.CreateNull() : x.ToToken()));
			case Type.STRING: return new JValue(str);
			case Type.NUMBER: return useInt ? new JValue(i) : new JValue(n);
			case Type.BOOL: return new JValue(b);
			default: return JValue.CreateNull();
		}
	}

	public bool IsNull { get { return type == Type.NULL; } }
	public bool IsString { get { return type == Type.STRING; } }
	public bool IsNumber { get { return type == Type.NUMBER; } }
	public bool IsObject { get { return type == Type.OBJECT; } }
	public bool IsArray { get { return type == Type.ARRAY; } }
	public bool IsBool { get { return type == Type.BOOL; } }
	public float f { get { return (float)n; } }
	public int Count { get { return list == null ? -1 : list.Count; } }

	/// <summary>Adds an item to an array (a null node becomes an array, as in JSONObject).</summary>
	public void Add(JSONObject obj)
	{
		if (obj == null) return;
		if (type != Type.ARRAY) { type = Type.ARRAY; if (list == null) list = new List<JSONObject>(); }
		list.Add(obj);
	}
	public void Add(string value) { Add(StringObject(value)); }

	/// <summary>Adds a field to an object (a null node becomes an object, as in JSONObject).</summary>
	public void AddField(string name, JSONObject obj)
	{
		if (obj == null) obj = new JSONObject();
		if (type != Type.OBJECT)
		{
			if (keys == null) keys = new List<string>();
			if (type == Type.ARRAY) for (int k = 0; k < list.Count; k++) keys.Add(k.ToString(CultureInfo.InvariantCulture));
			else if (list == null) list = new List<JSONObject>();
			type = Type.OBJECT;
		}
		keys.Add(name);
		list.Add(obj);
	}
	public void AddField(string name, string value) { AddField(name, StringObject(value)); }
	public void AddField(string name, bool value) { AddField(name, new JSONObject(value)); }
	public void AddField(string name, int value) { AddField(name, new JSONObject(value)); }
	public void AddField(string name, long value) { AddField(name, new JSONObject(value)); }
	public void AddField(string name, float value) { AddField(name, new JSONObject(value)); }
	public void AddField(string name, double value) { AddField(name, new JSONObject(value)); }

	public void SetField(string name, JSONObject obj)
	{
		// Replaces the value in place, so the field keeps its position; JSONObject removes the old
		// field and adds the new one at the end, which changes the key order in the printed text.
		if (HasField(name)) { list[keys.IndexOf(name)] = obj; return; }
		AddField(name, obj);
	}
	public void SetField(string name, string value) { SetField(name, StringObject(value)); }
	public void SetField(string name, bool value) { SetField(name, new JSONObject(value)); }
	public void SetField(string name, int value) { SetField(name, new JSONObject(value)); }
	public void SetField(string name, float value) { SetField(name, new JSONObject(value)); }

	public bool HasField(string name) { return type == Type.OBJECT && keys.Contains(name); }
	public JSONObject GetField(string name)
	{
		if (type != Type.OBJECT) return null;
		int k = keys.IndexOf(name);
		return k < 0 ? null : list[k];
	}
	public void RemoveField(string name)
	{
		if (type != Type.OBJECT) return;
		int k = keys.IndexOf(name);
		if (k >= 0) { keys.RemoveAt(k); list.RemoveAt(k); }
	}
	public void Clear() { type = Type.NULL; list = null; keys = null; str = null; n = 0; i = 0; b = false; useInt = false; }
	public JSONObject Copy() { return new JSONObject(ToString()); }

	/// <summary>An object's field by name (null if missing; setting adds or replaces it).</summary>
	public JSONObject this[string name] { get { return GetField(name); } set { SetField(name, value); } }
	public JSONObject this[int index]
	{
		get { return list != null && index >= 0 && index < list.Count ? list[index] : null; }
		set { if (list != null && index >= 0 && index < list.Count) list[index] = value; }
	}

	public Dictionary<string, string> ToDictionary()
	{
		if (type != Type.OBJECT) return null;
		var result = new Dictionary<string, string>();
		for (int k = 0; k < list.Count; k++)
		{
			var v = list[k];
			if (v == null) continue;
			if (v.type == Type.STRING) result[keys[k]] = v.str;
			else if (v.type == Type.NUMBER || v.type == Type.BOOL) result[keys[k]] = v.ToString();
		}
		return result;
	}

	public string Print(bool pretty = false) { return ToToken().ToString(pretty ? Formatting.Indented : Formatting.None); }
	public override string ToString() { return Print(); }
	public string ToString(bool pretty) { return Print(pretty); }

	public static implicit operator bool(JSONObject o) { return o != null; }
}
