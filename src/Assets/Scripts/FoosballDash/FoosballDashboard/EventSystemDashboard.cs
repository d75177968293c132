using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Modals;
using Jalbelio.Events;
using Jalbelio.MHInput;

namespace Jalbelio.Dashboard
{
	/// <summary>
	/// Event system is similar to Unity EventSystem, but dedicated to the Dashboard (with gamepad?).
	/// - Simulate a mouse click since Button can't use the global onClick from the proper EventSystem (Sent on our
	/// custom eventSystem instead).
	/// - Lost of currentSelected item when dashboard is hiiden/shown.
	/// </summary>
	public class EventSystemDashboard : MHMonoBehaviour
	{
		public static Dictionary<string, EventSystemDashboard> instancesByTag = new Dictionary<string, EventSystemDashboard>(2);

		public string eventSystemID = "mainDashboard";
		public float pressedDuration = 0.1f;
		protected BaseEventData dummybaseEvent;

		/// <summary>
		/// Player inputs, provided by DashboardController.
		/// </summary>
		protected IEventBus playerInputBus;

		/// <summary>
		/// Contains the current selected modal (in EventSystem SelectableContainers list).
		/// N.B. 'selectable' elements are found on SetActive() call by Unity, this is why AtCurrentModalChanged can
		/// SelectRandomSelectable().
		/// </summary>
		public ModalInsertable currentSelectedContainer;

		// /!\: Unity won't allow us to have a true selector and a target selector in the event system,
		// implementing our own selection system is the best way to go
		private GameObject m_CurrentSelected;
		private bool m_SelectionGuard;


		private void Start ()
		{
			dummybaseEvent = new BaseEventData( EventSystem.current );
			EventBus.Instance.AddListener<SlotChannel.CurrentModalChanged>( this, AtCurrentModalChanged );

			// The bus with player inputs, given by Dashboard (based on your plugged gamepad)
			playerInputBus = GetComponent<DashboardControllerBase>().DashboardBus;
			// Check MainPlayerInputChannel for available events
			playerInputBus.AddListener<MainPlayerInputChannel.Move>( this, AtMove );
			playerInputBus.AddListener<MainPlayerInputChannel.Swipe>( this, AtSwipe );
			playerInputBus.AddListener<MainPlayerInputChannel.Submit>( this, AtUse );
			playerInputBus.AddListener<MainPlayerInputChannel.Cancel>( this, AtCancel );
			playerInputBus.AddListener<MainPlayerInputChannel.Button>( this, AtButton );

			// A later instance with the same ID replaces the earlier one.
			instancesByTag[ eventSystemID ] = this;
		}


		public void AtCancel( MainPlayerInputChannel.Cancel ev )
		{
			// Simulate a ModalCloseTouchArea Close
			if( currentSelectedContainer == null ) return;
			// Sometimes when "touch back" modal has closed already
			currentSelectedContainer.modalView.GetModel().myBus.Publish( new ModalChannel.AtModalTouchClose(false) );
		}


		public void AtUse( MainPlayerInputChannel.Submit ev )
		{ 
			// Fires only on release, so one press gives one click.
			if( ev.buttonState == ButtonState.OnRelease )
			{
				if( currentSelectedGameObject == null )
				{
					Logger.Warn( "EventSystemDashboard submit but no currentSelectedGameObject" );
					return;
				}
				
				StartCoroutine( SimulateTouch( currentSelectedGameObject ) );
			}
		}
		
		
		/// <summary>
		/// Takes the object at submit time, so the exit reaches it even if the selection changes
		/// during the wait.
		/// </summary>
		public IEnumerator SimulateTouch( GameObject currentSelectedGameObject )
		{
			Log( "Dashboard", "Simulate Submit on " + currentSelectedGameObject.name );
			var dummyPointer = new PointerEventData( EventSystem.current );
			ExecuteEvents.Execute<IPointerEnterHandler>( currentSelectedGameObject, dummyPointer, ExecuteEvents.pointerEnterHandler );
			ExecuteEvents.Execute<IPointerClickHandler>( currentSelectedGameObject, dummyPointer, ExecuteEvents.pointerClickHandler );

			// Holds the simulated press for pressedDuration seconds; the default is 0.1.
			yield return new WaitForSeconds( pressedDuration );

			ExecuteEvents.Execute<IPointerExitHandler>( currentSelectedGameObject, dummyPointer, ExecuteEvents.pointerExitHandler );
		}


		protected void AtMove( MainPlayerInputChannel.Move ev )
		{
			if( currentSelectedGameObject == null )
			{
				Log( "EventSystemDashboard", "AtMove but no currentSelectedGameObject" );
				SelectRandomSelectable();
				return;
			}
			
			Log( "EventSystemDashboard", "atMove" );
				
			// Assumes every selected object carries a ButtonDashboard.
			var nextCmp = currentSelectedGameObject.GetComponent<ButtonDashboard>().GetNextInDirection( ev.direction );
			if( nextCmp == null )
			{
				Log( "EventSystemDashboard", "moveHandler could not find anything" );
				return;
			}
			
			
			// The container's first label is the key shared with ButtonDashboard.containerTag and
			// selectableContainers.
			var currentContainerTag = currentSelectedContainer.labels[ 0 ];
			var nextContainerTag = nextCmp.containerTag;
			
			if ( nextContainerTag == currentContainerTag )
			{
				this.SetSelectedGameObject( nextCmp.gameObject );
			}
			else
			{
				Debug.LogError( "Dashboard error - try to select a button from a not-current modal." + nextContainerTag + " vs " + currentContainerTag );
			}
		}


		protected void AtSwipe( MainPlayerInputChannel.Swipe e )
		{
			Log( "Dashboard", "Sending swipe as move " + e.direction );
			// The move runs first, so the swipe goes to the newly selected object.
			AtMove( new MainPlayerInputChannel.Move( e.direction ) );

			var swipeData = new SwipeEventData( EventSystem.current, e.direction );
			ExecuteEvents.Execute<ISwipeHandler>( currentSelectedGameObject, swipeData, MHExecuteEvents.swipeHandler );
		}


		protected void AtButton( MainPlayerInputChannel.Button e )
		{
			var actionData = new ButtonEventData( EventSystem.current, e.buttonState, e.actionName );
			ExecuteEvents.Execute<IButtonHandler>( currentSelectedGameObject, actionData, MHExecuteEvents.buttonHandler );
		}


		/// <summary>
		/// Callback for single ModalView changed (not for 'stackChanged').
		/// </summary>
		protected void AtCurrentModalChanged( SlotChannel.CurrentModalChanged ev )
		{
			// Force deselect (hide animation)
			DeselectCurrentObject( false );
			
			// The deselect above still runs when no modal remains, so nothing stays selected.
			if( ev.modalVM == null )
			{
				Log( "Dashboard", "AtCurrentModalChanged null" );
				return;
			}
			
			Log( "Dashboard", "AtCurrentModalChanged " + ev.modalVM.myContentGO.name );
			// Expects the ModalInsertable on the first child of the modal content.
			currentSelectedContainer = ev.modalVM.myContentGO.transform.GetChild( 0 ).gameObject.GetComponent<ModalInsertable>();
			
			SelectRandomSelectable();
		}

		
		/// <summary>
		/// Should be called when the panel is showned/hidden (modal close) (now).
		/// </summary>
		public void DeselectCurrentObject( bool autoSelectNext = true )
		{
			if( m_CurrentSelected != null )
			{
				Log( "Dashboard", "DeselectCurrentObject" );
				
				ExecuteEvents.Execute<IDeselectHandler>( m_CurrentSelected, dummybaseEvent, ExecuteEvents.deselectHandler );
				
				// Checked again because a deselect handler may have destroyed the object.
				if( enabledLogging && m_CurrentSelected != null ) // Handler may have destroy it (tweener animation at least)
				{
					m_CurrentSelected.name = m_CurrentSelected.name.Replace( "_SELECTED", string.Empty );
				}
				m_CurrentSelected = null;
			}

			if( autoSelectNext )
			{
				SelectRandomSelectable();
			}
		}


		/// <summary>
		/// Find a selectable GO from a container that is Active && Interactable.
		/// </summary>
		protected void SelectRandomSelectable()
		{
			// AtAppClose gets EventSystemDashboard already destroyed
			if( this == null || currentSelectedContainer == null || this.gameObject == null ){ return; }

			var container = currentSelectedContainer.labels[ 0 ];

			if( ButtonDashboard.selectableContainers.ContainsKey( container ) && ButtonDashboard.selectableContainers[ container ].Count > 0 )
			{
				foreach( var cmp in ButtonDashboard.selectableContainers[ container ] )
				{
					if( cmp.IsInteractable() && cmp.IsActive() && !cmp.IsDestroyed() )
					{
						Log( "Dashboard", "Found to default select " + cmp.gameObject.name );
						SetSelectedGameObject( cmp.gameObject );
						break;
					}
				}
			}
			else
			{
				Log( "Dashboard", "selectableContainers is empty " + container );
			}

			if( currentSelectedGameObject == null )
			{
				// Retries every 0.1 s until a selectable appears, such as after a modal's buttons
				// activate. The IsInvoking check stops the timers from stacking, and the
				// CancelInvoke below ends them.
				if( !IsInvoking( "SearchUntilSomethingIsSelected" ) )
				{
					InvokeRepeating( "SearchUntilSomethingIsSelected", 0.1f, 0.1f );
				}
			}
			else
			{
				CancelInvoke( "SearchUntilSomethingIsSelected" );
			}
		}


		protected void SearchUntilSomethingIsSelected()
		{
			SelectRandomSelectable();
		}


		public GameObject currentSelectedGameObject
		{
			get{ return m_CurrentSelected; }
		}
		
		
		/// <summary>
		/// Check if we're selecting an object.
		/// </summary>
		public bool alreadySelecting
		{
			get{ return m_SelectionGuard; }
		}
		
		
		/// <summary>
		/// Change the current selection to the specified object.
		/// </summary>
		public void SetSelectedGameObject( GameObject selected )
		{
			// Already selecting, can't be selecting twice
			if( m_SelectionGuard )
			{
				Debug.LogError( "Attempting to select " + selected + "while already selecting an object." );
				return;
			}

			// Raised before the equality check, so the early return below must lower it again or
			// every later selection would be refused.
			m_SelectionGuard = true;
			if( selected == m_CurrentSelected )
			{
				m_SelectionGuard = false;
				return;
			}

			Log( "Dashboard", "Selection: new (" + selected + ") old (" + m_CurrentSelected + ")" );

			// Passing false keeps the deselect from auto-picking another object before the new one
			// is assigned.
			DeselectCurrentObject( false );
			m_CurrentSelected = selected;
			// Set before the select event so handlers see the new object as selected.
			dummybaseEvent.selectedObject = m_CurrentSelected;
			
			ExecuteEvents.Execute<ISelectHandler>( m_CurrentSelected, dummybaseEvent, ExecuteEvents.selectHandler );

			m_SelectionGuard = false;

			if( enabledLogging )
			{
				// Only while logging; DeselectCurrentObject strips the same suffix, so both must
				// use the same text.
				selected.name = selected.name + "_SELECTED";
			}
		}

		public IEventBus GetInputBus(){ return playerInputBus; }
	}
}
