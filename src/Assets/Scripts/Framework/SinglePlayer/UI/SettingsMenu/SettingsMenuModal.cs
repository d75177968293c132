/*
 * Settings modal listener that stores its view model at attach. The close button finishes the
 * modal through that view model, and detach removes every listener this object registered; all
 * other modal events are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using Jalbelio.Modals;

namespace Jalbelio.SinglePlayer
{
	public class SettingsMenuModal : MHMonoBehaviour, IModalEventListener
	{
		private ModalViewModel myModalView;

		void Start () 
		{
		    base.Start ();
		}

		#region IModalEventListener implementation

		public void AtModalAttach (ModalChannel.AtModalAttach e)
		{
			myModalView = e.modalViewModel;
		}

		public void AtModalShow (ModalChannel.AtModalShow e)
		{
		}

		public void AtModalClickOverlay (ModalChannel.AtModalClickOverlay e)
		{
		}

		public void AtModalClickClose (ModalChannel.AtModalTouchClose e)
		{
			// Relies on AtModalAttach having stored the view model first.
			myModalView.Finish();
		}

		public void AtModalHide (ModalChannel.AtModalHide e)
		{
		}

		public void AtModalDetach (ModalChannel.AtModalDetach e)
		{
			EventBus.Instance.RemoveAllListeners(this);
		}

		public void AtModalEnter(ModalChannel.AtModalEnter e){}
		public void AtModalExit(ModalChannel.AtModalExit e){}

		public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) {}
		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) {}

		#endregion
	}
}
