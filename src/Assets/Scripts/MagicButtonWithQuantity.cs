using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine.UI;
using static Jalbelio.Currencies.CurrenciesChannel;

/// <summary>
/// A magic button that shows how many Magic the player has (quantityText, or the first Text of its children),
/// kept up to date from the Magic balance. It lets go of the board when the game is about to stop.
/// </summary>
public class MagicButtonWithQuantity : MagicButtonBase
{
	public Text quantityText;

	protected override void Init()
	{
		base.Init();
		if (quantityText == null)
		{
			quantityText = GetComponentInChildren<Text>(true);
		}
		RequestQuantity();
	}

	protected override void AddListeners()
	{
		base.AddListeners();
		EventBus.Instance.AddListener<CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtMagicQuantityUpdated);
		EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
	}

	protected void RequestQuantity()
	{
		EventBus.Instance.Publish(new GetAvailableCurrency<Currency.Magic>(ShowQuantity));
	}

	protected void AtMagicQuantityUpdated(CurrencyQuantityHasBeenUpdated<Currency.Magic> e)
	{
		ShowQuantity(e.newValue);
	}

	protected void ShowQuantity(int quantity)
	{
		if (quantityText != null)
		{
			quantityText.text = quantity.ToString();
		}
	}

	/// <summary>The game is about to stop: no more magic from this button.</summary>
	protected virtual void AtBeforeStopGame(GameChannel.BeforeStopGame e)
	{
		canPressButton = false;
		if (boardViewModel != null && boardViewModel.getModel() != null)
		{
			boardViewModel.getModel().myBus.RemoveAllListeners(this);
		}
	}
}
