/*
 * Base component for game modals. It holds the modal view model that subclasses set, and it
 * returns the attached node's feature slug, or an empty string when there is no view or node.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace AlraVex
{
	public abstract class GameModalKlondike : MHMonoBehaviour
	{
		protected ModalViewModel myModalView;

		public string GetFeatureSlug()
		{
			if (myModalView != null && myModalView.node != null)
			{
				return myModalView.node.GetFeatureSlug();
			}
			return string.Empty;
		}
	}
}
