using System;
using AlraVex;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;

/// <summary>
/// The versus magic button: each player has a limited number of magic uses per tournament (the LimitedUsageVM of the
/// same button shows them). A press uses one while some are left.
/// </summary>
public class MagicButtonLimitedUsage : MagicButtonBase
{
	protected LimitedUsageVM usageView;

	protected LimitedUsageModel GetUsage()
	{
		if (usageView == null)
		{
			// Walks up from this object. Each ancestor's subtree is searched, inactive objects
			// included, until a LimitedUsageVM is found. A hit is cached. A miss is searched again
			// on the next call.
			for (Transform t = transform; t != null && usageView == null; t = t.parent)
			{
				usageView = t.GetComponentInChildren<LimitedUsageVM>(true);
			}
		}
		return usageView != null ? usageView.model : null;
	}

	protected override void AtTouch()
	{
		if (boardViewModel == null || boardViewModel.getModel() == null)
		{
			Logger.Warn("Game is not running but Magic is pressed.");
			return;
		}
		if (boardViewModel.getModel().powerupBlockers > 0)
		{
			Logger.Info("Ignored magic touch because powerupBlockers");
			return;
		}

		var usage = GetUsage();
		if (usage != null && usage.IsDepleted())
		{
			Logger.Info("Ignored magic touch: no magic left for this player");
			return;
		}

		if (canPressButton)
		{
			try
			{
				canPressButton = false;
				// a versus player's Magic balance is this tournament's magic: it answers the board's balance check
				EventBus.Instance.AddListener<CurrenciesChannel.CheckAvailableCurrency<Currency.Magic>>(this, e => e.callback(usage == null || !usage.IsDepleted()));
				boardViewModel.getModel().myBus.Publish(new BoardChannel.MagicActionEvent());
				EventBus.Instance.RemoveAllListeners<CurrenciesChannel.CheckAvailableCurrency<Currency.Magic>>(this);
				if (usage != null)
				{
					// One use is taken only after the action was published. An exception skips it
					// and leaves canPressButton false.
					usage.Use();
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
	}

	protected override void AtMagicStateEvent(BoardChannel.MagicStateEvent ev)
	{
		var usage = GetUsage();
		// Usage is read before the base runs, and the button is disabled after it. The base cannot
		// re-enable a depleted button.
		base.AtMagicStateEvent(ev);
		if (usage != null && usage.IsDepleted())
		{
			canPressButton = false;
		}
	}
}
