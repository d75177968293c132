// Stand-in for Unity's UI (UnityEngine.UI) and event system (UnityEngine.EventSystems): texts, images,
// buttons, toggles and sliders that keep their state; selectables show their state (normal, highlighted,
// pressed, disabled) by their transition; a tap reaches a Button's onClick or an object's pointer handlers;
// ExecuteEvents sends an event (pointer, drag and drop, select, submit, move) to an object's handlers.
// Nothing is drawn. Only the members the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
		public bool IsDestroyed() { return this == null; }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
		/// <summary>
		/// The event system passed in is not kept, and selectedObject is a plain property in this
		/// stub; in Unity, reading or setting it reads or sets the event system's current
		/// selection.
		/// </summary>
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
		/// <summary>
		/// Both cameras are always null in this stub; Unity gives the camera of the raycaster that
		/// hit the pressed or entered object.
		/// </summary>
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

	public enum MoveDirection { Left, Up, Right, Down, None }

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 moveVector { get; set; }
		public MoveDirection moveDir { get; set; }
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
	public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

	/// <summary>Sends an event to the handlers of type T on an object (active and enabled ones), as Unity's ExecuteEvents does.</summary>
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			var result = data as T;
			if (result == null) throw new ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
			return result;
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null) return false;
			var handlers = target.GetComponents<MonoBehaviour>().Where(c => c is T && c.isActiveAndEnabled).Cast<T>().ToList();
			foreach (var h in handlers)
			{
				try { functor(h, eventData); }
				catch (Exception e) { Debug.LogException(e); }
			}
			return handlers.Count > 0;
		}

		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (var t = root == null ? null : root.transform; t != null; t = t.parent)
				if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
			return null;
		}

		/// <summary>The nearest object upwards from root that has an active handler of type T.</summary>
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (var t = root == null ? null : root.transform; t != null; t = t.parent)
				if (t.gameObject.GetComponents<MonoBehaviour>().Any(c => c is T && c.isActiveAndEnabled)) return t.gameObject;
			return null;
		}

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get { return (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d)); } }
		public static EventFunction<IPointerExitHandler> pointerExitHandler { get { return (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d)); } }
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d)); } }
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d)); } }
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d)); } }
		public static EventFunction<IBeginDragHandler> beginDragHandler { get { return (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d)); } }
		public static EventFunction<IDragHandler> dragHandler { get { return (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d)); } }
		public static EventFunction<IEndDragHandler> endDragHandler { get { return (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d)); } }
		public static EventFunction<IDropHandler> dropHandler { get { return (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d)); } }
		public static EventFunction<ISelectHandler> selectHandler { get { return (h, d) => h.OnSelect(d); } }
		public static EventFunction<IDeselectHandler> deselectHandler { get { return (h, d) => h.OnDeselect(d); } }
		public static EventFunction<ISubmitHandler> submitHandler { get { return (h, d) => h.OnSubmit(d); } }
		public static EventFunction<IMoveHandler> moveHandler { get { return (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d)); } }
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem current_;
		public static EventSystem current
		{
			// When no event system exists, this stub makes one on a new object named EventSystem;
			// Unity's current gives null then.
			get { if (current_ == null) current_ = FindObjectOfType<EventSystem>() ?? new GameObject("EventSystem").AddComponent<EventSystem>(); return current_; }
			set { current_ = value; }
		}
		/// <summary>The event system of the scene if there is one (current makes one when there is none).</summary>
		internal static EventSystem Existing { get { return current_ != null ? current_ : FindObjectOfType<EventSystem>(); } }
		public GameObject currentSelectedGameObject { get; private set; }
		public bool sendNavigationEvents { get; set; } = true;
		public int pixelDragThreshold { get; set; } = 10;
		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, null); }
		/// <summary>Deselects the old object and selects the new one, sending OnDeselect and OnSelect.</summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData data)
		{
			if (selected == currentSelectedGameObject) return;
			data = data ?? new BaseEventData(this);
			var old = currentSelectedGameObject;
			currentSelectedGameObject = selected;
			ExecuteEvents.Execute(old, data, ExecuteEvents.deselectHandler);
			ExecuteEvents.Execute(selected, data, ExecuteEvents.selectHandler);
		}
		/// <summary>
		/// Always false in this stub, whatever the pointer; Unity asks the input module whether the
		/// pointer is over a UI object.
		/// </summary>
		public bool IsPointerOverGameObject() { return false; }
		public bool IsPointerOverGameObject(int pointerId) { return false; }

		/// <summary>
		/// The active objects under the pointer's position whose rect holds it, topmost (last drawn) first.
		/// </summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			// Hits come from comparing the pointer position with each rect's world corners
			// directly; unlike Unity, no canvas raycaster or camera is used.
			var hits = Engine.Roots().SelectMany(r => r.GetComponentsInChildren<RectTransform>(false))
				.Where(rt => rt.gameObject.GetComponent<UnityEngine.UI.Graphic>() != null && rt.gameObject.GetComponent<UnityEngine.UI.Graphic>().raycastTarget)
				.Where(rt => { var c = new Vector3[4]; rt.GetWorldCorners(c); return eventData.position.x >= c[0].x && eventData.position.x <= c[2].x && eventData.position.y >= c[0].y && eventData.position.y <= c[2].y; })
				.Reverse();
			foreach (var rt in hits) raycastResults.Add(new RaycastResult { gameObject = rt.gameObject, screenPosition = eventData.position, worldPosition = eventData.position });
		}
	}

	/// <summary>Sends a tap to an object as a device's touch does: down, up, then click, each to the handlers of the nearest
	/// object upwards that has one (as Unity's ExecuteEvents, every handler component of that object; an exception in a handler is logged).</summary>
	public static class Tap
	{
		public static void Send(GameObject go)
		{
			var data = new PointerEventData(EventSystem.current) { pointerPress = go, rawPointerPress = go, pointerEnter = go, position = go.transform.position, pressPosition = go.transform.position };
			data.pointerCurrentRaycast = new RaycastResult { gameObject = go, worldPosition = go.transform.position, screenPosition = go.transform.position };
			data.pointerPressRaycast = data.pointerCurrentRaycast;
			ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
		}
	}
}

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}

namespace UnityEngine.UI
{

	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public Material material;
		public float crossFadeAlpha = 1f;
		/// <summary>
		/// The alpha is set at once and the duration is ignored; Unity fades the canvas renderer's
		/// alpha over the duration.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { crossFadeAlpha = alpha; }
		/// <summary>
		/// This writes the color field at once, so a tint changes color itself; Unity tweens the
		/// canvas renderer and leaves color as it was set.
		/// </summary>
		public void CrossFadeColor(Color target, float duration, bool ignoreTimeScale, bool useAlpha) { color = target; }
		public virtual void SetAllDirty() { }
		/// <summary>
		/// Empty here, and Image does not override it, so an image keeps its rect size; Unity's
		/// Image resizes its rect to the sprite's native size.
		/// </summary>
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
		/// <summary>
		/// These defaults differ from Unity's: there, highlighted is a light grey, pressed a darker
		/// grey, and disabled that grey at half alpha, while here highlighted is white and pressed
		/// and disabled are opaque grey.
		/// </summary>
		public static ColorBlock defaultColorBlock { get { return new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.gray, disabledColor = Color.gray, colorMultiplier = 1, fadeDuration = 0.1f }; } }
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	[Serializable]
	public class AnimationTriggers
	{
		public string normalTrigger = "Normal";
		public string highlightedTrigger = "Highlighted";
		public string pressedTrigger = "Pressed";
		public string disabledTrigger = "Disabled";
	}

	/// <summary>
	/// Keeps its state from the pointer and selection as Unity's does (Normal, Highlighted, Pressed, Disabled, the
	/// old order) and shows it by its transition: a tint of the target graphic, a swapped sprite or an
	/// Animator trigger. Navigation finds the nearest active selectable in a direction.
	/// </summary>
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, IMoveHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }

		[SerializeField] bool m_Interactable = true;
		public Graphic targetGraphic;
		public Transition transition = Transition.ColorTint;
		public SpriteState spriteState;
		public AnimationTriggers animationTriggers = new AnimationTriggers();
		public ColorBlock colors = ColorBlock.defaultColorBlock;
		public Navigation navigation = Navigation.defaultNavigation;
		bool isPointerInside, isPointerDown, hasSelection;

		public bool interactable
		{
			get { return m_Interactable; }
			set { if (m_Interactable == value) return; m_Interactable = value; EvaluateAndTransitionToSelectionState(false); }
		}
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		public Animator animator { get { return GetComponent<Animator>(); } }

		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (var t = transform; t != null; t = t.parent)
			{
				var g = t.GetComponent<CanvasGroup>();
				if (g != null && !g.interactable) return false;
				if (g != null && g.ignoreParentGroups) break;
			}
			return true;
		}

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable()) return SelectionState.Disabled;
				if (isPointerDown) return SelectionState.Pressed;
				if (hasSelection || isPointerInside) return SelectionState.Highlighted;
				return SelectionState.Normal;
			}
		}

		protected override void OnEnable() { base.OnEnable(); isPointerDown = false; EvaluateAndTransitionToSelectionState(true); }
		protected override void OnDisable() { InstantClearState(); base.OnDisable(); }

		protected virtual void InstantClearState()
		{
			isPointerInside = isPointerDown = hasSelection = false;
			DoStateTransition(SelectionState.Normal, true);
		}

		void EvaluateAndTransitionToSelectionState(bool instant)
		{
			if (!IsActive()) return;
			DoStateTransition(currentSelectionState, instant);
		}

		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			switch (transition)
			{
				case Transition.ColorTint:
					if (targetGraphic == null) break;
					var c = state == SelectionState.Disabled ? colors.disabledColor : state == SelectionState.Pressed ? colors.pressedColor
						: state == SelectionState.Highlighted ? colors.highlightedColor : colors.normalColor;
					targetGraphic.CrossFadeColor(c * colors.colorMultiplier, instant ? 0f : colors.fadeDuration, true, true);
					break;
				case Transition.SpriteSwap:
					if (image == null) break;
					image.overrideSprite = state == SelectionState.Disabled ? spriteState.disabledSprite : state == SelectionState.Pressed ? spriteState.pressedSprite
						: state == SelectionState.Highlighted ? spriteState.highlightedSprite : null;
					break;
				case Transition.Animation:
					var a = animator;
					if (a == null || animationTriggers == null) break;
					a.ResetTrigger(animationTriggers.normalTrigger); a.ResetTrigger(animationTriggers.highlightedTrigger);
					a.ResetTrigger(animationTriggers.pressedTrigger); a.ResetTrigger(animationTriggers.disabledTrigger);
					a.SetTrigger(state == SelectionState.Disabled ? animationTriggers.disabledTrigger : state == SelectionState.Pressed ? animationTriggers.pressedTrigger
						: state == SelectionState.Highlighted ? animationTriggers.highlightedTrigger : animationTriggers.normalTrigger);
					break;
			}
		}

		public Selectable FindSelectable(Vector3 dir)
		{
			dir = dir.normalized;
			var pos = transform.position;
			float best = float.NegativeInfinity;
			Selectable found = null;
			foreach (var sel in Object.FindObjectsOfType<Selectable>())
			{
				if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
				// Distance is measured between transform positions; Unity measures from the edge
				// of this object's rect, in the move direction, to the other rect's center.
				var v = sel.transform.position - pos;
				float dot = Vector3.Dot(dir, v);
				if (dot <= 0) continue;
				float score = dot / v.sqrMagnitude;
				if (score > best) { best = score; found = sel; }
			}
			return found;
		}
		Selectable FindOn(Vector3 dir, Navigation.Mode axis, Selectable explicitTarget)
		{
			if (navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
			return (navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * dir) : null;
		}
		public virtual Selectable FindSelectableOnLeft() { return FindOn(Vector3.left, Navigation.Mode.Horizontal, navigation.selectOnLeft); }
		public virtual Selectable FindSelectableOnRight() { return FindOn(Vector3.right, Navigation.Mode.Horizontal, navigation.selectOnRight); }
		public virtual Selectable FindSelectableOnUp() { return FindOn(Vector3.up, Navigation.Mode.Vertical, navigation.selectOnUp); }
		public virtual Selectable FindSelectableOnDown() { return FindOn(Vector3.down, Navigation.Mode.Vertical, navigation.selectOnDown); }

		public virtual void OnMove(AxisEventData eventData)
		{
			Selectable next = null;
			switch (eventData.moveDir)
			{
				case MoveDirection.Left: next = FindSelectableOnLeft(); break;
				case MoveDirection.Right: next = FindSelectableOnRight(); break;
				case MoveDirection.Up: next = FindSelectableOnUp(); break;
				case MoveDirection.Down: next = FindSelectableOnDown(); break;
			}
			if (next != null && next.IsActive()) { eventData.selectedObject = next.gameObject; next.Select(); }
		}

		public virtual void Select() { EventSystem.current.SetSelectedGameObject(gameObject); }
		/// <summary>
		/// Any button sets the pressed state in this stub; Unity's selectable ignores pointer down
		/// and up from every button but the left.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			var events = EventSystem.Existing;
			if (IsInteractable() && navigation.mode != Navigation.Mode.None && events != null) events.SetSelectedGameObject(gameObject, eventData);
			isPointerDown = true;
			EvaluateAndTransitionToSelectionState(false);
		}
		public virtual void OnPointerUp(PointerEventData eventData) { isPointerDown = false; EvaluateAndTransitionToSelectionState(false); }
		public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; EvaluateAndTransitionToSelectionState(false); }
		public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; EvaluateAndTransitionToSelectionState(false); }
		public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; EvaluateAndTransitionToSelectionState(false); }
		public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; EvaluateAndTransitionToSelectionState(false); }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		/// <summary>
		/// Any button clicks in this stub; Unity's Button acts only on the left button.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
		/// <summary>
		/// Submit only invokes onClick here; Unity's Button also shows the pressed state briefly
		/// before returning to its state.
		/// </summary>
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
				// allowSwitchOff is never read, so a grouped toggle can be turned off even when it
				// is the only one on; Unity keeps it on when the group does not allow switching
				// off.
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

	/// <summary>Keeps whether it masks and shows its graphic; nothing is clipped since nothing is drawn.</summary>
	public class Mask : UIBehaviour { public bool showMaskGraphic = true; }

	public class Shadow : UIBehaviour { public Color effectColor = new Color(0, 0, 0, 0.5f); public Vector2 effectDistance = new Vector2(1, -1); }
	public class Outline : Shadow { }

	/// <summary>
	/// No layout is done in this stub, so children keep their positions; Unity's grid layout places
	/// them in cells of cellSize with spacing.
	/// </summary>
	public class GridLayoutGroup : UIBehaviour
	{
		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing;
		public int constraintCount = 2;
	}
}
