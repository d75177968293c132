// Stand-in for Unity's GameObject, Component and Behaviour: components, tags, activation, lookups in the
// hierarchy (also for interfaces). Not Unity: the plain part the game calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf_ = true;
		internal bool isAssetRoot;
		/// <summary>Part of a loaded asset (a prefab), not of the scene: true when its root object was loaded as an asset.</summary>
		internal bool isAsset { get { return transform_ == null ? isAssetRoot : transform_.root.gameObject.isAssetRoot; } set { isAssetRoot = value; } }
		Transform transform_;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { Engine.AddRoot(this); }
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool detached)
		{
			this.name = name;
			isAsset = detached;
			transform_ = new RectTransform();  // every object carries a RectTransform, so UI lookups find one
			Attach(transform_);
		}

		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public Transform transform { get { return transform_; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelf_; } }
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isAsset || !activeSelf_) return false;
				var p = transform_.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}
		public bool isStatic { get; set; }
		/// <summary>
		/// Always a new Scene whose name is fixed as "Main". Unity returns the scene the object is
		/// in.
		/// </summary>
		public Scene scene { get { return new Scene(); } }

		public bool CompareTag(string t) { return tag == t; }

		void Attach(Component c) { c.gameObject_ = this; components.Add(c); }

		internal Component AddComponentSilently(Type type)
		{
			if (type == typeof(Transform)) return transform_;
			if (type == typeof(RectTransform)) return transform_;
			var c = (Component)Activator.CreateInstance(type, true);
			c.name = name;
			Attach(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			var c = AddComponentSilently(type);
			if (!isAsset) { if (c is Animator a) { if (a.isActiveAndEnabled) a.Enter(); } else Engine.Awaken(c); }
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type); }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return components.Where(type.IsInstanceOfType).ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !isAsset) yield break;
			if (isAsset && !includeInactive && !activeSelf_) yield break;
			yield return this;
			foreach (var child in transform_.children.ToList())
				foreach (var go in child.gameObject.SelfAndDescendants(includeInactive))
					yield return go;
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return SelfAndDescendants(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
		}
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return SelfAndDescendants(includeInactive).SelectMany(g => g.components.Where(type.IsInstanceOfType)).ToArray();
		}
		public T GetComponentInParent<T>() { return GetComponentsInParent<T>().FirstOrDefault(); }
		public T GetComponentInParent<T>(bool includeInactive) { return GetComponentsInParent<T>(includeInactive).FirstOrDefault(); }
		public Component GetComponentInParent(Type type) { return GetComponentsInParent<Component>(true).FirstOrDefault(type.IsInstanceOfType); }
		/// <summary>
		/// includeInactive is ignored: every ancestor from this object up is searched, active or
		/// not. Unity by default skips components on inactive objects.
		/// </summary>
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var result = new List<T>();
			for (var t = transform_; t != null; t = t.parent)
				result.AddRange(t.gameObject.components.OfType<T>());
			return result.ToArray();
		}

		public void SetActive(bool value)
		{
			if (activeSelf_ == value) return;
			bool before = activeInHierarchy;
			activeSelf_ = value;
			bool after = activeInHierarchy;
			if (before != after) Engine.ActivationChanged(this, after);
		}
		/// <summary>
		/// Sets only this object's own flag, as SetActive does. Unity's SetActiveRecursively also
		/// sets the flag on every child.
		/// </summary>
		public void SetActiveRecursively(bool value) { SetActive(value); }

		/// <summary>
		/// The options argument is ignored, so nothing is logged when no behaviour has the method.
		/// Unity logs an error for RequireReceiver, the default.
		/// </summary>
		public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (var c in components.OfType<MonoBehaviour>().ToList()) Engine.CallMessage(c, method, value);
		}
		public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (var c in GetComponentsInChildren<MonoBehaviour>(false)) Engine.CallMessage(c, method, value);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (var root in Engine.Roots().Where(r => r.activeInHierarchy && r.name == parts[0]))
				{
					var t = root.transform.Find(parts[1]);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Engine.AllGameObjects(false).FirstOrDefault(g => g.name == name);
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return Engine.AllGameObjects(false).FirstOrDefault(g => g.tag == tag); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.AllGameObjects(false).Where(g => g.tag == tag).ToArray(); }
		/// <summary>
		/// Makes an empty object named after the type, with no mesh, renderer or collider. Unity's
		/// CreatePrimitive adds these.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type) { return new GameObject(type.ToString()); }
	}

	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public struct Scene { public string name { get { return "Main"; } } }

	public class Component : Object
	{
		internal GameObject gameObject_;
		public GameObject gameObject { get { return gameObject_; } }
		public Transform transform { get { return gameObject_ == null ? null : gameObject_.transform; } }
		public string tag { get { return gameObject_.tag; } set { gameObject_.tag = value; } }
		public new string name { get { return gameObject_ != null ? gameObject_.name : base.name; } set { if (gameObject_ != null) gameObject_.name = value; else base.name = value; } }

		public bool CompareTag(string t) { return gameObject_.tag == t; }
		public T GetComponent<T>() { return gameObject_.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject_.GetComponent(type); }
		public Component GetComponent(string type) { return gameObject_.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObject_.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return gameObject_.GetComponents(type); }
		public void GetComponents<T>(List<T> results) { gameObject_.GetComponents(results); }
		public T GetComponentInChildren<T>() { return gameObject_.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject_.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type) { return gameObject_.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>() { return gameObject_.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject_.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { gameObject_.GetComponentsInChildren(includeInactive, result); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return gameObject_.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return gameObject_.GetComponentInParent<T>(); }
		public T GetComponentInParent<T>(bool includeInactive) { return gameObject_.GetComponentInParent<T>(includeInactive); }
		public Component GetComponentInParent(Type type) { return gameObject_.GetComponentInParent(type); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObject_.GetComponentsInParent<T>(includeInactive); }
		public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject_.SendMessage(method, value, options); }
		public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject_.BroadcastMessage(method, value, options); }
	}

	public class Behaviour : Component
	{
		bool enabled_ = true;
		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if (enabled_ == value) return;
				enabled_ = value;
				if (gameObject_ != null && gameObject_.activeInHierarchy) Engine.EnabledChanged(this, value);
			}
		}
		public bool isActiveAndEnabled { get { return enabled_ && gameObject_ != null && gameObject_.activeInHierarchy; } }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = type.Name;
			Engine.CallMessage(so, "Awake", null);
			Engine.CallMessage(so, "OnEnable", null);
			return so;
		}
	}
}
