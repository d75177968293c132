/*
 * Minimal listener for the profile menu modal: attach stores the modal view, and touching close
 * calls Finish, which finishes that view. Overlay clicks and all other lifecycle events do
 * nothing. Finish is public and uses myModalView, so it works only after attach has set it.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace Jalbelio.UserProfile
{
	public class ProfileMenuModal : MHMonoBehaviour, IModalEventListener
	{ 
		private ModalViewModel myModalView;
		
		public ProfileMenuModal()
		{
		}
		
		private void Start()
	    {
	        base.Start();
	    }
	
		#region IModalEventListener implementation
		public void AtModalAttach(ModalChannel.AtModalAttach e)
		{
			// The only state this class keeps; null until attach.
			myModalView = e.modalViewModel;
		}
		
		
		public void AtModalShow(ModalChannel.AtModalShow e)
		{
		}
		
		public void AtModalClickOverlay( ModalChannel.AtModalClickOverlay e )
		{
		}
		
		public void AtModalClickClose( ModalChannel.AtModalTouchClose e )
		{
			Finish();
		}
	
		public void AtModalHide(ModalChannel.AtModalHide e)
		{
		}
		
		public void AtModalDetach( ModalChannel.AtModalDetach e )
		{
		}
		
		public void AtModalEnter(ModalChannel.AtModalEnter e)
		{
		}
		
		public void AtModalExit(ModalChannel.AtModalExit e)
		{
		}
		
		public void AtModalInAnimationFinished( ModalChannel.AtModalInAnimationFinished e )
		{
		}
		
		public void AtModalOutAnimationFinished( ModalChannel.AtModalOutAnimationFinished e )
		{
		}
		#endregion
		
		public void Finish()
		{
			myModalView.Finish();
		}
	}
}
