/*
 * Shows the new-leaderboard result and pays out its reward: Start wires the play button to Play,
 * which publishes a Magic currency update of rewardAmount tagged as a reward, disables the button
 * and finishes the modal with true.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Currencies;
using System.Collections.Generic;


public class NewLeaderboardMenuViewModel : MHMonoBehaviour
{
	public Text rewardText;
	public Button playButton;
	
	public string localizationKeyNewLdb;
	
	/// <summary>
	/// Stays 0 until SetRewardAmount runs, so Play before that pays out 0.
	/// </summary>
	int rewardAmount;
	
	private NewLeaderboardMenuModal myModal;

	public NewLeaderboardMenuViewModel()
	{
	}
	
	void Start()
	{
		base.Start();
		
		myModal = GetComponent<NewLeaderboardMenuModal>();
		playButton.onClick.AddListener( Play );
	}
	
	public void Play()
	{
		PayOutReward();
		ToggleButtons( false );
		myModal.Finish( true );
	}
	
	public void PayOutReward()
	{
		EventBus.Instance.Publish( new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(rewardAmount, CurrencyUpdateSource.Reward));
	}
	
	public void SetText( int points, int rank,int magic )
	{
		// Fills the localized text under localizationKeyNewLdb using the keys points, rank and
		// magic.
		rewardText.text = Language.Get( localizationKeyNewLdb, new Dictionary<string, string>{{"points", points.ToString()},{"rank", rank.ToString()},{"magic", magic.ToString()}} );
	}
	
	public void SetRewardAmount( int rewardAmount )
	{
		this.rewardAmount = rewardAmount;
	}
	
	private void ToggleButtons( bool enabled )
	{
		playButton.interactable = enabled;
	}
}
