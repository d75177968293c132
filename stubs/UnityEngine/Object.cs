// Stand-in for Unity's UnityEngine.Object: names, Instantiate (deep copy of a GameObject tree or an
// asset), Destroy at the end of the frame, FindObjectOfType. Not Unity: the plain part the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId = 1;
		readonly int instanceId = nextId++;
		internal bool destroyed;

		public string name { get; set; }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return instanceId; }
		public override string ToString() { return (name ?? "") + " (" + GetType().Name + ")"; }
		public override int GetHashCode() { return instanceId; }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !(o == null); }

		public static void Destroy(Object obj, float t = 0f)
		{
			if (ReferenceEquals(obj, null)) return;
			Engine.ScheduleDestroy(obj, t);
		}
		/// <summary>
		/// allowDestroyingAssets is ignored and the object goes at once, whatever it is; Unity
		/// refuses to destroy an asset unless that argument is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { Engine.DestroyNow(obj); }
		internal bool keptOnLoad;
		/// <summary>Marks the object (a component marks its object) to outlive SceneManager.LoadScene.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			if (target is Component c) target = c.gameObject;
			if (!ReferenceEquals(target, null)) target.keptOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
		/// <summary>
		/// worldPositionStays is ignored, so the copy always keeps its local position, rotation and
		/// scale under the parent. Unity does that only when the argument is false.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			var copy = (T)Clone(original, null);
			var t = TransformOf(copy);
			if (t != null) { t.position = position; t.rotation = rotation; }
			return copy;
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			var copy = (T)Clone(original, parent);
			var t = TransformOf(copy);
			if (t != null) { t.position = position; t.rotation = rotation; }
			return copy;
		}
		public static Object Instantiate(Object original) { return Clone(original, null); }
		public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Instantiate<Object>(original, position, rotation); }

		static Transform TransformOf(Object o)
		{
			if (o is GameObject go) return go.transform;
			if (o is Component c) return c.transform;
			return null;
		}

		static Object Clone(Object original, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is Component comp)
			{
				var goCopy = (GameObject)Clone(comp.gameObject, parent);
				int index = comp.gameObject.components.IndexOf(comp);
				return goCopy.components[index];
			}
			if (original is GameObject go)
			{
				var map = new Dictionary<Object, Object>();
				var copy = CopyTree(go, map);
				foreach (var pair in map)
					if (pair.Key is Component src && !(src is Transform)) Serializer.CopyFields(src, pair.Value, map);
				copy.name = go.name + "(Clone)";
				copy.isAsset = false;
				copy.transform.SetParent(parent, false);
				if (parent == null) Engine.AddRoot(copy);
				Engine.Awaken(copy);
				return copy;
			}
			var clone = (Object)Activator.CreateInstance(original.GetType(), true);
			Serializer.CopyFields(original, clone, new Dictionary<Object, Object>());
			clone.name = original.name + "(Clone)";
			return clone;
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(src.name, true);
			copy.activeSelf_ = src.activeSelf;
			copy.tag = src.tag;
			copy.layer = src.layer;
			map[src] = copy;
			map[src.transform] = copy.transform;
			copy.transform.CopyFrom(src.transform);
			foreach (var c in src.components)
			{
				if (c is Transform) continue;
				var cc = copy.AddComponentSilently(c.GetType());
				map[c] = cc;
			}
			foreach (var child in src.transform.children.ToList())
			{
				var childCopy = CopyTree(child.gameObject, map);
				childCopy.transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		public static T FindObjectOfType<T>() where T : class { return Engine.AllComponents(false).OfType<T>().FirstOrDefault() ?? Engine.AllObjects(false).OfType<T>().FirstOrDefault(); }
		public static Object FindObjectOfType(Type type) { return Engine.AllComponents(false).FirstOrDefault(type.IsInstanceOfType); }
		public static T[] FindObjectsOfType<T>() where T : class { return Engine.AllComponents(false).OfType<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type) { return Engine.AllComponents(false).Where(type.IsInstanceOfType).ToArray(); }
	}

	/// <summary>
	/// Only some of Unity's flags are named here (no NotEditable, DontSaveInEditor, DontSaveInBuild
	/// or DontUnloadUnusedAsset), though DontSave and HideAndDontSave carry Unity's values.
	/// </summary>
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }
}
