// Stand-in for Unity's art and rendering objects: blank placeholders (Sprite, Texture2D, AudioClip,
// Font, Material...), Canvas, CanvasGroup, Camera, Animator (parameters, triggers, the state events of its
// asset), ParticleSystem. Nothing is drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object { public int width { get; set; } = 1; public int height { get; set; } = 1; }
	public enum TextureFormat { RGBA32, ARGB32, RGB24 }
	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
		/// <summary>
		/// Any non-empty data counts as an image here, and the size stays as it was; Unity decodes
		/// PNG or JPG data, resizes the texture to it and gives false for data it cannot decode.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
		public bool Resize(int width, int height) { this.width = width; this.height = height; return true; }
		public void Apply() { }
		public byte[] EncodeToPNG() { return new byte[0]; }
	}
	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>The 9-slice borders (left, bottom, right, top): none on a placeholder.</summary>
		public Vector4 border { get; set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect, name = texture == null ? "sprite" : texture.name }; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
	}
	/// <summary>
	/// Every clip lasts one second here, unlike Unity, where length is the clip's real duration.
	/// </summary>
	public class AudioClip : Object { public float length { get { return 1f; } } }
	public class Font : Object { }
	/// <summary>
	/// Gives a shader for any name, where Unity gives null for a shader it cannot find.
	/// </summary>
	public class Shader : Object { public static Shader Find(string name) { return new Shader { name = name }; } }
	public class Material : Object
	{
		public Material() { }
		public Material(Material source) { name = source == null ? "" : source.name; }
		public Material(Shader shader) { }
		public Color color { get; set; } = Color.white;
		public void SetColor(string prop, Color c) { color = c; }
		public void SetFloat(string prop, float v) { }
	}
	public class Mesh : Object { public Vector3[] vertices { get; set; } public int[] triangles { get; set; } public Vector2[] uv { get; set; } public void RecalculateNormals() { } }
	public class RuntimeAnimatorController : Object { }
	public class AnimationClip : Object { public float length { get { return 1f; } } }

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
	public class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public string sortingLayerName { get; set; }
		public Camera worldCamera { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }
		public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
		public static void ForceUpdateCanvases() { }
	}
	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
		public bool ignoreParentGroups;
	}
	public class Camera : Behaviour
	{
		/// <summary>
		/// Gives the first Camera found, whatever its tag; Unity gives the first enabled camera
		/// tagged MainCamera.
		/// </summary>
		public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
		public float orthographicSize { get; set; } = 5f;
		public Color backgroundColor { get; set; }
		/// <summary>
		/// All four conversions give the point back unchanged, unlike Unity, which maps it through
		/// the camera's projection and viewport.
		/// </summary>
		public Vector3 ViewportToWorldPoint(Vector3 p) { return p; }
		public Vector3 WorldToViewportPoint(Vector3 p) { return p; }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return p; }
		public Vector3 WorldToScreenPoint(Vector3 p) { return p; }
	}
	public class Renderer : Component { public bool enabled { get; set; } = true; public Material material { get; set; } public Material sharedMaterial { get; set; } public int sortingOrder { get; set; } }

	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
	public class AnimatorControllerParameter { public string name; public AnimatorControllerParameterType type; }
	public struct AnimatorStateInfo
	{
		internal string state;
		public bool IsName(string name) { return state == name; }
		/// <summary>
		/// These are fixed values: every state reads as finished (1) with no length, while Unity
		/// gives the playing state's real progress and length.
		/// </summary>
		public float normalizedTime { get { return 1f; } }
		public float length { get { return 0f; } }
	}
	/// <summary>
	/// Keeps its parameters, the triggers set and the state it is in; draws nothing. A state's animation
	/// events (set in the asset: state, time, function, parameter) are sent with SendMessage to the object's
	/// behaviours that long after the state starts: the default state starts when the animator is enabled,
	/// Play starts a state, and a trigger starts the state its transition names (or the state of its name).
	/// </summary>
	public class Animator : Behaviour
	{
		[Serializable]
		public class StateEvent { public string state; public float time; public string function; public string parameter; }
		[Serializable]
		public class Transition { public string trigger; public string state; }

		public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
		public RuntimeAnimatorController runtimeAnimatorController;
		public string defaultState;
		public List<StateEvent> events = new List<StateEvent>();
		public List<Transition> transitions = new List<Transition>();
		public readonly List<string> triggersSet = new List<string>();
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		int entered;
		public float speed { get; set; } = 1f;
		public string currentState { get; private set; }

		internal void Enter() { if (!string.IsNullOrEmpty(defaultState)) Play(defaultState); }

		public void SetTrigger(string name)
		{
			triggersSet.Add(name);
			var t = transitions.Find(x => x.trigger == name);
			if (t != null) Play(t.state);
			else if (events.Exists(e => e.state == name)) Play(name);
		}
		public void ResetTrigger(string name) { triggersSet.Remove(name); }
		public void SetBool(string name, bool v) { values[name] = v; }
		public bool GetBool(string name) { object v; return values.TryGetValue(name, out v) && (bool)v; }
		public void SetInteger(string name, int v) { values[name] = v; }
		public void SetFloat(string name, float v) { values[name] = v; }
		public void Play(string state, int layer = -1, float time = 0f)
		{
			currentState = state;
			int entry = ++entered;
			foreach (var e in events.FindAll(x => x.state == state))
			{
				var ev = e;
				Engine.After(speed > 0 ? ev.time / speed : 0f, () =>
				{
					if (entry == entered && this != null && isActiveAndEnabled) gameObject.SendMessage(ev.function, ev.parameter, SendMessageOptions.DontRequireReceiver);
				});
			}
		}
		public void Rebind() { }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { state = currentState }; }
	}
}

namespace UnityEngine
{
	/// <summary>Keeps whether it plays and emits, and the particles set on it; none are emitted or drawn.</summary>
	public class ParticleSystem : Component
	{
		public struct EmissionModule { internal ParticleSystem system; public bool enabled { get { return system.emitting; } set { system.emitting = value; } } }
		public struct Particle
		{
			public Vector3 position { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
			public uint randomSeed { get; set; }
		}
		internal bool emitting = true;
		Particle[] particles = new Particle[0];
		public bool isPlaying { get; private set; }
		public EmissionModule emission { get { return new EmissionModule { system = this }; } }
		public int maxParticles { get; set; } = 1000;
		public float startLifetime { get; set; } = 5f;
		public int particleCount { get { return particles.Length; } }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public int GetParticles(Particle[] into)
		{
			int n = System.Math.Min(into.Length, particles.Length);
			System.Array.Copy(particles, into, n);
			return n;
		}
		public void SetParticles(Particle[] from, int size)
		{
			particles = new Particle[System.Math.Min(size, from.Length)];
			System.Array.Copy(from, particles, particles.Length);
		}
	}
}
