// Stand-in for SimpleJSON (the old API with JSONClass, JSONArray, JSONData), built on Newtonsoft.Json:
// JSON.Parse reads with Newtonsoft, ToString writes with it. A missing key reads as a node that equals
// null and converts to 0/false/"", and takes the value when assigned, as SimpleJSON's lazy creator does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
	}

	public abstract class JSONNode
	{
		public virtual JSONNode this[int aIndex] { get { return null; } set { } }
		public virtual JSONNode this[string aKey] { get { return null; } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }
		public virtual void Add(string aKey, JSONNode aItem) { }
		public virtual void Add(JSONNode aItem) { Add("", aItem); }
		public virtual JSONNode Remove(string aKey) { return null; }
		public virtual JSONNode Remove(int aIndex) { return null; }
		public virtual JSONNode Remove(JSONNode aNode) { return aNode; }
		public virtual IEnumerable<JSONNode> Childs { get { yield break; } }
		public virtual bool HasKey(string aKey) { return false; }
		public virtual JSONNode Clone() { return Parse(ToString()); }

		public virtual int AsInt
		{
			get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? (int)v : 0; }
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}
		public virtual long AsLong
		{
			get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? (long)v : 0; }
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}
		public virtual float AsFloat
		{
			get { float v; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f; }
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}
		public virtual double AsDouble
		{
			get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0; }
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}
		public virtual bool AsBool
		{
			get { bool v; if (bool.TryParse(Value, out v)) return v; return !string.IsNullOrEmpty(Value) && Value != "0"; }
			set { Value = value ? "true" : "false"; }
		}
		public virtual JSONArray AsArray { get { return this as JSONArray; } }
		public virtual JSONClass AsObject { get { return this as JSONClass; } }
		public string AsString { get { return Value; } }

		internal abstract JToken ToToken();
		public override string ToString() { return ToToken().ToString(Formatting.None); }
		/// <summary>
		/// aPrefix is ignored and Newtonsoft's indentation is used, whereas SimpleJSON builds its
		/// indentation from the given prefix.
		/// </summary>
		public virtual string ToString(string aPrefix) { return ToToken().ToString(Formatting.Indented); }

		public static implicit operator JSONNode(string s) { return new JSONData(s); }
		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null && (ReferenceEquals(a, null) || a is JSONLazyCreator)) return true;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static JSONNode Parse(string aJSON)
		{
			// Text that Newtonsoft rejects throws its JsonReaderException, whereas SimpleJSON's
			// own parser accepts loose input such as unquoted keys and values.
			return FromToken(JToken.Parse(aJSON));
		}

		internal static JSONNode FromToken(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var c = new JSONClass();
					foreach (var p in ((JObject)token).Properties()) c.Add(p.Name, FromToken(p.Value));
					return c;
				case JTokenType.Array:
					var a = new JSONArray();
					foreach (var item in (JArray)token) a.Add(FromToken(item));
					return a;
				case JTokenType.Null:
					return new JSONData("") { isNull = true };
				case JTokenType.Boolean:
					return new JSONData((bool)token ? "true" : "false") { kind = JTokenType.Boolean };
				case JTokenType.Integer:
				case JTokenType.Float:
					return new JSONData(((JValue)token).ToString(CultureInfo.InvariantCulture)) { kind = token.Type };
				default:
					return new JSONData((string)token);
			}
		}
	}

	public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		readonly Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();
		readonly List<string> order = new List<string>();

		public override JSONNode this[string aKey]
		{
			get { JSONNode n; return m_Dict.TryGetValue(aKey, out n) ? n : new JSONLazyCreator(this, aKey); }
			set { Add(aKey, value); }
		}
		public override JSONNode this[int aIndex]
		{
			get { return aIndex < 0 || aIndex >= order.Count ? null : m_Dict[order[aIndex]]; }
			set { if (aIndex >= 0 && aIndex < order.Count) m_Dict[order[aIndex]] = value; }
		}
		public override int Count { get { return m_Dict.Count; } }
		public IEnumerable<string> Keys { get { return order.ToList(); } }
		public override void Add(string aKey, JSONNode aItem)
		{
			if (string.IsNullOrEmpty(aKey)) aKey = Guid.NewGuid().ToString();
			if (!m_Dict.ContainsKey(aKey)) order.Add(aKey);
			m_Dict[aKey] = aItem ?? new JSONData("") { isNull = true };
		}
		public override JSONNode Remove(string aKey)
		{
			JSONNode n;
			if (!m_Dict.TryGetValue(aKey, out n)) return null;
			m_Dict.Remove(aKey); order.Remove(aKey);
			return n;
		}
		public override JSONNode Remove(JSONNode aNode)
		{
			var key = order.FirstOrDefault(k => ReferenceEquals(m_Dict[k], aNode));
			return key == null ? null : Remove(key);
		}
		public override bool HasKey(string aKey) { return m_Dict.ContainsKey(aKey); }
		/// <summary>
		/// Returns a copy, so the node can be changed while looping over it; SimpleJSON yields
		/// straight from its live collection, where such a change throws. The enumerators here and
		/// in JSONArray copy the same way.
		/// </summary>
		public override IEnumerable<JSONNode> Childs { get { return order.Select(k => m_Dict[k]).ToList(); } }
		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { return order.Select(k => new KeyValuePair<string, JSONNode>(k, m_Dict[k])).ToList().GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
		internal override JToken ToToken()
		{
			var o = new JObject();
			foreach (var k in order) o[k] = m_Dict[k].ToToken();
			return o;
		}
	}

	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		readonly List<JSONNode> m_List = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{
			get { return aIndex < 0 || aIndex >= m_List.Count ? new JSONLazyCreator(this) : m_List[aIndex]; }
			set { if (aIndex < 0 || aIndex >= m_List.Count) m_List.Add(value); else m_List[aIndex] = value; }
		}
		public override JSONNode this[string aKey] { get { return new JSONLazyCreator(this); } set { m_List.Add(value); } }
		public override int Count { get { return m_List.Count; } }
		public override void Add(string aKey, JSONNode aItem) { m_List.Add(aItem); }
		public override JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= m_List.Count) return null;
			var n = m_List[aIndex]; m_List.RemoveAt(aIndex); return n;
		}
		public override JSONNode Remove(JSONNode aNode) { m_List.Remove(aNode); return aNode; }
		public override IEnumerable<JSONNode> Childs { get { return m_List.ToList(); } }
		public IEnumerator<JSONNode> GetEnumerator() { return m_List.ToList().GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
		internal override JToken ToToken() { return new JArray(m_List.Select(n => n.ToToken())); }
	}

	public class JSONData : JSONNode
	{
		string m_Data;
		internal JTokenType kind = JTokenType.String;
		internal bool isNull;

		public JSONData(string aData) { m_Data = aData; }
		public JSONData(float aData) { AsFloat = aData; kind = JTokenType.Float; }
		public JSONData(double aData) { AsDouble = aData; kind = JTokenType.Float; }
		public JSONData(bool aData) { AsBool = aData; kind = JTokenType.Boolean; }
		public JSONData(int aData) { AsInt = aData; kind = JTokenType.Integer; }
		public JSONData(long aData) { AsLong = aData; kind = JTokenType.Integer; }

		public override string Value { get { return m_Data; } set { m_Data = value; isNull = false; kind = JTokenType.String; } }
		/// <summary>
		/// Numbers and bools are written bare, for example 5 and true, whereas SimpleJSON's
		/// JSONData always writes its value as a quoted string, "5" and "true".
		/// </summary>
		internal override JToken ToToken()
		{
			if (isNull) return JValue.CreateNull();
			if (kind == JTokenType.Boolean) return new JValue(AsBool);
			if (kind == JTokenType.Integer) return new JValue(AsLong);
			if (kind == JTokenType.Float) return new JValue(AsDouble);
			return new JValue(m_Data);
		}
	}

	internal class JSONLazyCreator : JSONNode
	{
		JSONNode m_Node;
		readonly string m_Key;

		public JSONLazyCreator(JSONNode aNode) { m_Node = aNode; }
		public JSONLazyCreator(JSONNode aNode, string aKey) { m_Node = aNode; m_Key = aKey; }

		void Set(JSONNode aVal)
		{
			if (m_Key == null) m_Node.Add(aVal); else m_Node.Add(m_Key, aVal);
			m_Node = null;
		}
		public override JSONNode this[int aIndex] { get { return new JSONLazyCreator(this); } set { var a = new JSONArray(); a.Add(value); Set(a); } }
		public override JSONNode this[string aKey] { get { return new JSONLazyCreator(this, aKey); } set { var c = new JSONClass(); c.Add(aKey, value); Set(c); } }
		public override void Add(string aKey, JSONNode aItem) { var c = new JSONClass(); c.Add(aKey, aItem); Set(c); }
		public override string Value { get { return ""; } set { Set(new JSONData(value)); } }
		internal override JToken ToToken() { return new JValue(""); }
		public override string ToString() { return ""; }
	}
}
