using System.Collections;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Currencies
{
	/// <summary>
	/// The shown balance of one currency. A subclass finds its manager and listens to the updates; when the balance grows
	/// the shown number counts up to the new balance (once the icons flew from startPosition), then AnimationForIconsFinished runs.
	/// </summary>
	public abstract class BaseCurrencyBalanceVM : MHMonoBehaviour
	{
		public Text amount;

		/// <summary>
		/// Debug builds: show a fake purchase of 200 at start.
		/// </summary>
		public bool fakePurchaseTest;

		/// <summary>
		/// How long the shown number takes to count up to the new balance.
		/// </summary>
		public float countDuration = 1f;

		/// <summary>
		/// How long the count waits for the pack position before it starts anyway.
		/// </summary>
		public float maxWaitForStartPosition = 0.5f;

		protected int currentAmount;

		protected Vector3 startPosition = Vector3.zero;

		protected bool isFromDailyFree;

		protected bool isFromConversion;

		protected bool purchaseInprogress;

		/// <summary>
		/// Hides the base Start. base.Start runs first, then the subclass fills currentAmount
		/// before the text is set.
		/// </summary>
		protected new void Start()
		{
			base.Start();
			AttachListenersAndGetAmount();
			if (amount != null)
			{
				amount.text = currentAmount.ToString();
			}
		}

		/// <summary>
		/// Finds the manager, sets currentAmount and adds the listeners.
		/// </summary>
		protected abstract void AttachListenersAndGetAmount();

		/// <summary>
		/// The shown number reached the new balance.
		/// </summary>
		protected virtual void AnimationForIconsFinished()
		{
		}

		/// <summary>
		/// Brings the shown number to the balance of the manager (here: to currentAmount).
		/// </summary>
		protected virtual void UpdateTheCurrencyUI(bool waitForStartPosition)
		{
			if (amount != null)
			{
				amount.text = currentAmount.ToString();
			}
		}

		/// <summary>
		/// Counts the shown number up by amountToAdd to finalAmount.
		/// </summary>
		protected IEnumerator AddToQuantityText(int amountToAdd, int finalAmount, bool waitForStartPosition)
		{
			purchaseInprogress = true;

			if (waitForStartPosition)
			{
				float waited = 0f;
				// Waits for startPosition to be set or for maxWaitForStartPosition to pass. When
				// deltaTime is 0, each frame counts as 0.02, so a 0.5 wait still ends after 25
				// frames.
				while (startPosition == Vector3.zero && waited < maxWaitForStartPosition)
				{
					waited += Time.deltaTime > 0f ? Time.deltaTime : 0.02f;
					yield return null;
				}
			}

			int fromAmount = finalAmount - amountToAdd;
			// One step per unit, up to 20. Adding 7 gives 7 steps of 1. Adding 500 gives 20 steps
			// of 25, each countDuration / 20 apart. Zero or a negative amount gives one step.
			int steps = Mathf.Clamp(amountToAdd, 1, 20);
			for (int step = 1; step <= steps; step++)
			{
				yield return new WaitForSeconds(countDuration / steps);
				// Example: from 100, adding 7 over 7 steps shows 101, 102 … 107.
				int shown = fromAmount + Mathf.RoundToInt((float)amountToAdd * step / steps);
				if (amount != null)
				{
					amount.text = shown.ToString();
				}
			}

			currentAmount = finalAmount;
			if (amount != null)
			{
				amount.text = currentAmount.ToString();
			}
			// Cleared so the next count waits for a fresh start position.
			startPosition = Vector3.zero;
			purchaseInprogress = false;

			AnimationForIconsFinished();
		}

		protected void RemoveListeners()
		{
			EventBus.Instance.RemoveAllListeners(this);
		}
	}
}
