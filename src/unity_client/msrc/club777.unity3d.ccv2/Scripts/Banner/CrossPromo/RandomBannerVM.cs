namespace CrossPromo
{
	using System.Collections.Generic;
	using Jalbelio.Base;
	using UnityEngine;

	/// <summary>
	/// The in-game banner (AdMob/GameBanner). Its cross-promo slot gets a random banner of the slot's placement when the
	/// prefab is attached (RenlaLorManager fills every XPromoSlot after an attach). The game shows it, hides it under
	/// toasts, and releases it when the game ends, which takes the banner views out of the slot.
	/// </summary>
	public class RandomBannerVM : MHMonoBehaviour
	{
		protected bool initialized;

		public void Init()
		{
			initialized = true;
			Show();
		}

		public void Show()
		{
			// Show does nothing before Init or after Release. Hide works in any state.
			if (!initialized)
			{
				return;
			}
			SetViewsActive(true);
		}

		public void Hide()
		{
			SetViewsActive(false);
		}

		protected List<XPromoSlot> GetSlots()
		{
			// The true argument includes inactive slots, so hidden slots are shown, hidden and
			// released as well.
			return new List<XPromoSlot>(GetComponentsInChildren<XPromoSlot>(true));
		}

		protected void SetViewsActive(bool active)
		{
			foreach (var slot in GetSlots())
			{
				for (int i = 0; i < slot.transform.childCount; i++)
				{
					slot.transform.GetChild(i).gameObject.SetActive(active);
				}
			}
		}

		public void Release()
		{
			initialized = false;
			foreach (var slot in GetSlots())
			{
				// Children are copied first, because releasing takes views out of the slot and
				// changes childCount.
				var views = new List<GameObject>();
				for (int i = 0; i < slot.transform.childCount; i++)
				{
					views.Add(slot.transform.GetChild(i).gameObject);
				}
				foreach (var view in views)
				{
					BannerViewHelper.ReleaseView(view);
				}
			}
		}
	}
}
