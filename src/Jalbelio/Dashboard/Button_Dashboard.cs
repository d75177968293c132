using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using DG.Tweening;

using UnityEngine.Events;
using UnityEngine.EventSystems;

using Jalbelio.Base;
using Jalbelio.Dashboard;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace Jalbelio.Dashboard
{
	/// <summary>
	/// Button whose automatic navigation only reaches ButtonDashboards registered under the same
	/// container tag. The tag is the first label of the parent ModalInsertable. Selection goes
	/// through the EventSystemDashboard registered under eventSystemID.
	/// </summary>
	[Serializable]
	public class ButtonDashboard : Button{

		/// <summary>
		/// Registry shared by all instances. Entries are added when the tag is found and removed on
		/// disable. Lists are kept even when they become empty.
		/// </summary>
		static public Dictionary<string, List<ButtonDashboard>> selectableContainers = new Dictionary<string, List<ButtonDashboard>>(10);

		public string containerTag { get; private set; }

		protected SelectionState lastState;
		public string eventSystemID = "mainDashboard";
		public UnityEvent OnSelectEvent = new UnityEvent();
		public UnityEvent OnDeselectEvent = new UnityEvent();
		public UnityEvent OnDisableEvent = new UnityEvent();
	

		protected override void OnEnable () {
			base.OnEnable ();
			
			lastState = SelectionState.Normal;
			// Polls every 0.2 s, starting 0.1 s after enable, until a labelled parent modal is
			// found. Without one it keeps polling while enabled.
			InvokeRepeating("SearchForContainerTag", 0.1f, 0.2f);
		}

		public void SearchForContainerTag()
		{
			ModalInsertable parentModal = GetComponentInParent<ModalInsertable>();
			if (parentModal == null || parentModal.labels == null || parentModal.labels.Length == 0)
			{
				return;
			}

			containerTag = parentModal.labels[0];

			if (!selectableContainers.ContainsKey(containerTag))
			{
				selectableContainers[containerTag] = new List<ButtonDashboard>(10);
			}
			// Each enable adds this button once more, and OnDisable removes one occurrence. This
			// keeps the list balanced across enable and disable cycles.
			selectableContainers[containerTag].Add(this);
			CancelInvoke("SearchForContainerTag");
		}

		public bool IsSelectedInDashboard()
		{
			return gameObject != null && EventSystemDashboard.instancesByTag != null && 
				EventSystemDashboard.instancesByTag.ContainsKey(eventSystemID) && 
					EventSystemDashboard.instancesByTag[eventSystemID].currentSelectedGameObject == gameObject;
		}

		protected override void OnDisable()
		{
			base.OnDisable ();
			
			if (containerTag != null && selectableContainers.ContainsKey(containerTag))
			{
				selectableContainers[containerTag].Remove(this);
			}

			// Clears the dashboard selection so a disabled button does not stay selected.
			if (IsSelectedInDashboard())
			{
				EventSystemDashboard.instancesByTag[eventSystemID].DeselectCurrentObject(true);
			}

			CancelInvoke("SearchForContainerTag");
		}

		public override Selectable FindSelectableOnLeft()
		{
			if (navigation.mode == UnityEngine.UI.Navigation.Mode.Explicit)
			{
				return navigation.selectOnLeft;
			}
			// Automatic mode has both the Horizontal and the Vertical bits set, so these checks
			// also pass for Automatic.
			if ((navigation.mode & UnityEngine.UI.Navigation.Mode.Horizontal) != 0)
			{
				return FindSelectableFromContainer(transform.rotation * Vector3.left);
			}
			return null;
		}
		
		public override Selectable FindSelectableOnRight()
		{
			if (navigation.mode == UnityEngine.UI.Navigation.Mode.Explicit)
			{
				return navigation.selectOnRight;
			}
			if ((navigation.mode & UnityEngine.UI.Navigation.Mode.Horizontal) != 0)
			{
				return FindSelectableFromContainer(transform.rotation * Vector3.right);
			}
			return null;
		}
		
		public override Selectable FindSelectableOnUp()
		{
			if (navigation.mode == UnityEngine.UI.Navigation.Mode.Explicit)
			{
				return navigation.selectOnUp;
			}
			if ((navigation.mode & UnityEngine.UI.Navigation.Mode.Vertical) != 0)
			{
				return FindSelectableFromContainer(transform.rotation * Vector3.up);
			}
			return null;
		}
		
		public override Selectable FindSelectableOnDown()
		{
			if (navigation.mode == UnityEngine.UI.Navigation.Mode.Explicit)
			{
				return navigation.selectOnDown;
			}
			if ((navigation.mode & UnityEngine.UI.Navigation.Mode.Vertical) != 0)
			{
				return FindSelectableFromContainer(transform.rotation * Vector3.down);
			}
			return null;
		}

		public override void OnMove(AxisEventData eventData)
		{
			// Directional moves go through GetNextInDirection instead.
			throw new UnityException("Not supported because of BaseEventData not-overridable functions and singleton nature of eventSystem");
		}
		
		/// <summary>
		/// Returns null for other directions and when nothing is found. An explicit target that is
		/// not a ButtonDashboard makes the cast throw.
		/// </summary>
		public ButtonDashboard GetNextInDirection(MoveDirection moveDir)
		{
			ButtonDashboard next = null;
			switch (moveDir)
			{
				case MoveDirection.Right:
					next = (ButtonDashboard)FindSelectableOnRight();
					break;
				case MoveDirection.Up:
					next = (ButtonDashboard)FindSelectableOnUp();
					break;
				case MoveDirection.Left:
					next = (ButtonDashboard)FindSelectableOnLeft();
					break;
				case MoveDirection.Down:
					next = (ButtonDashboard)FindSelectableOnDown();
					break;
			}

			return next;
		}
		public Selectable FindSelectableFromContainer(Vector3 dir)
		{
			dir = dir.normalized;
			Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
			// The search starts at the point on this rect's edge in the move direction, in world
			// space.
			Vector3 pos = transform.TransformPoint(GetPointOnRectEdge(transform as RectTransform, localDir));
			float maxScore = Mathf.NegativeInfinity;
			
			Selectable maxSelectable = null;

			if (containerTag != null && selectableContainers.ContainsKey(containerTag))
			{
				for (int i = 0 ; i < selectableContainers[containerTag].Count ; ++i)
				{
					Selectable sel = selectableContainers[containerTag][i];

					if (sel == this || sel == null)
						continue;
					
					if (!sel.IsInteractable() || sel.navigation.mode == UnityEngine.UI.Navigation.Mode.None)
						continue;
					
					RectTransform selRect = sel.transform as RectTransform;
					Vector3 selCenter = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
					Vector3 myVector = sel.transform.TransformPoint(selCenter) - pos;
					
					// Value that is the distance out along the direction.
					float dot = Vector3.Dot(dir, myVector);
					
					// Skip elements that are in the wrong direction or which have zero distance.
					// This also ensures that the scoring formula below will not have a division by zero error.
					if (dot <= 0)
						continue;

					// Every list in the registry must only hold buttons carrying that list's tag.
					if (containerTag != ((ButtonDashboard)sel).containerTag)
					{
						throw new UnityException("Found a ButtonDashboard with tag " + ((ButtonDashboard)sel).containerTag + 
				           			" but is in selectableContainers[" + containerTag + "]");
					}

					// This scoring function has two priorities:
					// - Score higher for positions that are closer.
					// - Score higher for positions that are located in the right direction.
					// This scoring function combines both of these criteria.
					// It can be seen as this:
					//   Dot (dir, myVector.normalized) / myVector.magnitude
					// The first part equals 1 if the direction of myVector is the same as dir, and 0 if it's orthogonal.
					// The second part scores lower the greater the distance is by dividing by the distance.
					// The formula below is equivalent but more optimized.
					//
					// If a given score is chosen, the positions that evaluate to that score will form a circle
					// that touches pos and whose center is located along dir. A way to visualize the resulting functionality is this:
					// From the position pos, blow up a circular balloon so it grows in the direction of dir.
					// The first Selectable whose center the circular balloon touches is the one that's chosen.
					float score = dot / myVector.sqrMagnitude;
					
					if (score > maxScore)
					{
						maxScore = score;
						maxSelectable = sel;
					}
				}
			}
			return maxSelectable;
		}
		
		/// <summary>
		/// Scales dir so that its larger component is ±1, which puts the point on the rect border.
		/// For example, a 100×40 rect centred at 0 with dir (0.5, 0.25) becomes (1, 0.5), giving
		/// (50, 10). A zero dir gives the centre.
		/// </summary>
		static private Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir) 
		{
			if (rect == null)
				return Vector3.zero;
			if (dir != Vector2.zero)
				dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
			dir = rect.rect.center + Vector2.Scale(rect.rect.size, dir * 0.5f);
			return dir;
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
		}
		
		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);
		}
		
		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
		}
		
		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
		}
		
		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);

			OnSelectEvent.Invoke();
		}
		
		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);

			OnDeselectEvent.Invoke();
		}

		public override void Select()
		{
			// Ignores the call while the dashboard event system is already selecting, so the
			// selection is not set re-entrantly.
			if (EventSystemDashboard.instancesByTag[eventSystemID].alreadySelecting)
				return;
			
			EventSystemDashboard.instancesByTag[eventSystemID].SetSelectedGameObject(gameObject);
		}

		protected override void DoStateTransition (SelectionState newState, bool instant)
		{
			base.DoStateTransition (newState, instant);

			switch (newState) {
				case SelectionState.Normal:
				break;
				
				case SelectionState.Highlighted:
				break;
				
				case SelectionState.Pressed:
				break;
				
				case SelectionState.Disabled:
				// Fires on every transition into Disabled.
				OnDisableEvent.Invoke();
				break;
				
				default:
				break;
			}

			lastState = newState;

		}
	}
}
