// Stand-in for Unity's UI (UnityEngine.UI) and event system (UnityEngine.EventSystems): texts, images,
// buttons, toggles and sliders that keep their state; a tap reaches a Button's onClick or an object's
// pointer handlers. Nothing is drawn. Only the members the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
		public GameObject selectedObject { get; set; }
		public bool used { get; private set; }
		public void Use() { used = true; }
	}

	public enum PointerInputButton { Left, Right, Middle }

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public int pointerId { get; set; }
		public int clickCount { get; set; } = 1;
		public GameObject pointerPress { get; set; }
		public GameObject pointerEnter { get; set; }
		public GameObject pointerDrag { get; set; }
		public GameObject rawPointerPress { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public RaycastResult pointerPressRaycast { get; set; }
		public PointerInputButton button { get; set; }
		public bool dragging { get; set; }
		public bool eligibleForClick { get; set; } = true;
		public Camera pressEventCamera { get { return null; } }
		public Camera enterEventCamera { get { return null; } }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public float distance;
		public Vector3 worldPosition;
		public Vector2 screenPosition;
		public bool isValid { get { return gameObject != null; } }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public class EventSystem : UIBehaviour
	{
		static EventSystem current_;
		public static EventSystem current
		{
			get { if (current_ == null) current_ = FindObjectOfType<EventSystem>() ?? new GameObject("EventSystem").AddComponent<EventSystem>(); return current_; }
			set { current_ = value; }
		}
		public GameObject currentSelectedGameObject { get; private set; }
		public bool sendNavigationEvents { get; set; } = true;
		public int pixelDragThreshold { get; set; } = 10;
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
		public void SetSelectedGameObject(GameObject selected, BaseEventData data) { currentSelectedGameObject = selected; }
		public bool IsPointerOverGameObject() { return false; }
		public bool IsPointerOverGameObject(int pointerId) { return false; }

		/// <summary>
		/// The active objects under the pointer's position whose rect holds it, topmost (last drawn) first.
		/// </summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			var hits = Engine.Roots().SelectMany(r => r.GetComponentsInChildren<RectTransform>(false))
				.Where(rt => rt.gameObject.GetComponent<UnityEngine.UI.Graphic>() != null && rt.gameObject.GetComponent<UnityEngine.UI.Graphic>().raycastTarget)
				.Where(rt => { var c = new Vector3[4]; rt.GetWorldCorners(c); return eventData.position.x >= c[0].x && eventData.position.x <= c[2].x && eventData.position.y >= c[0].y && eventData.position.y <= c[2].y; })
				.Reverse();
			foreach (var rt in hits) raycastResults.Add(new RaycastResult { gameObject = rt.gameObject, screenPosition = eventData.position, worldPosition = eventData.position });
		}
	}

	/// <summary>Sends a tap to an object as a device's touch does: down, up, then click, each to the nearest handler upwards.</summary>
	public static class Tap
	{
		static T Handler<T>(GameObject go) where T : class
		{
			for (var t = go.transform; t != null; t = t.parent)
			{
				var h = t.gameObject.GetComponents<MonoBehaviour>().FirstOrDefault(c => c is T && c.isActiveAndEnabled);
				if (h != null) return h as T;
			}
			return null;
		}

		public static void Send(GameObject go)
		{
			var data = new PointerEventData(EventSystem.current) { pointerPress = go, rawPointerPress = go, pointerEnter = go, position = go.transform.position, pressPosition = go.transform.position };
			data.pointerCurrentRaycast = new RaycastResult { gameObject = go, worldPosition = go.transform.position, screenPosition = go.transform.position };
			data.pointerPressRaycast = data.pointerCurrentRaycast;
			var down = Handler<IPointerDownHandler>(go);
			down?.OnPointerDown(data);
			var up = Handler<IPointerUpHandler>(go);
			up?.OnPointerUp(data);
			var click = Handler<IPointerClickHandler>(go);
			click?.OnPointerClick(data);
		}
	}
}

namespace UnityEngine.UI
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public Material material;
		public float crossFadeAlpha = 1f;
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { crossFadeAlpha = alpha; }
		public void CrossFadeColor(Color target, float duration, bool ignoreTimeScale, bool useAlpha) { color = target; }
		public virtual void SetAllDirty() { }
		public virtual void SetNativeSize() { }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class MaskableGraphic : Graphic { public bool maskable = true; }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		public Sprite sprite;
		public Sprite overrideSprite;
		public Type type;
		public FillMethod fillMethod;
		public float fillAmount = 1f;
		public bool preserveAspect;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
		public Rect uvRect = new Rect(0, 0, 1, 1);
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Font font;
		public int fontSize = 14;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool supportRichText = true;
		public bool resizeTextForBestFit;
		public float lineSpacing = 1f;
	}

	public struct Navigation
	{
		[Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
		public Mode mode { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
		public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
	}

	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }
		public static ColorBlock defaultColorBlock { get { return new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.gray, disabledColor = Color.gray, colorMultiplier = 1, fadeDuration = 0.1f }; } }
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		public bool interactable = true;
		public Graphic targetGraphic;
		public Transition transition = Transition.ColorTint;
		public SpriteState spriteState;
		public ColorBlock colors = ColorBlock.defaultColorBlock;
		public Navigation navigation = Navigation.defaultNavigation;
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		public virtual bool IsInteractable()
		{
			if (!interactable) return false;
			for (var t = transform; t != null; t = t.parent)
			{
				var g = t.GetComponent<CanvasGroup>();
				if (g != null && !g.interactable) return false;
			}
			return true;
		}
		public virtual void Select() { EventSystem.current.SetSelectedGameObject(gameObject); }
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
		public virtual void OnSubmit(BaseEventData eventData) { OnPointerClick(null); }
	}

	public class ToggleGroup : UIBehaviour { public bool allowSwitchOff; }

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		[SerializeField] bool m_IsOn;
		public ToggleGroup group;
		public Graphic graphic;
		public ToggleEvent onValueChanged = new ToggleEvent();
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				if (value && group != null)
					foreach (var other in group.transform.root.GetComponentsInChildren<Toggle>().Where(t => t != this && t.group == group)) other.isOn = false;
				onValueChanged.Invoke(value);
			}
		}
		public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		[SerializeField] float m_Value;
		public float minValue;
		public float maxValue = 1f;
		public bool wholeNumbers;
		public SliderEvent onValueChanged = new SliderEvent();
		public float value
		{
			get { return m_Value; }
			set
			{
				var v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
		public float normalizedValue { get { return Mathf.InverseLerp(minValue, maxValue, m_Value); } set { this.value = Mathf.Lerp(minValue, maxValue, value); } }
	}

	public class Shadow : UIBehaviour { public Color effectColor = new Color(0, 0, 0, 0.5f); public Vector2 effectDistance = new Vector2(1, -1); }
	public class Outline : Shadow { }

	public class GridLayoutGroup : UIBehaviour
	{
		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing;
		public int constraintCount = 2;
	}
}
