using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine.EventSystems;

namespace AlraVex
{
	/// <summary>The "+" next to the magic button: opens the magic shop, unless the board's power-ups are blocked.</summary>
	public class AddMagicButton : MHMonoBehaviour, IPointerClickHandler
	{
		public SolitaireBoardModel boardModel;
		protected ThrottleCallback clickTrigger;

		public void OnPointerClick(PointerEventData e)
		{
			// Built on the first tap and reused; every later tap goes through the same
			// ThrottleCallback.
			if (clickTrigger == null)
			{
				clickTrigger = new ThrottleCallback(OpenShop, "AddMagicButton");
			}
			clickTrigger.Trigger();
		}

		protected void OpenShop()
		{
			// With no board attached there are no blockers, so the shop opens.
			if (boardModel != null && boardModel.powerupBlockers > 0)
			{
				Logger.Info("AddMagicButton ignored because powerupBlockers");
				return;
			}
			EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new MHNavigationChannel.MagicShopMetaScreen()));
		}
	}
}
