/*
 * Drives the new-game menu's two buttons, which Start wires to Continue and Quit alongside the
 * sibling NewGameMenuModal.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.SinglePlayer;

public class NewGameMenuViewModel : MHMonoBehaviour
{
	public Button continueButton;
	public Button quitButton;
	
	private NewGameMenuModal myModal;

	public NewGameMenuViewModel()
	{
	}
	
	void Start()
	{
		base.Start();
		
		myModal = GetComponent<NewGameMenuModal>();
		continueButton.onClick.AddListener( Continue );
		quitButton.onClick.AddListener( Quit );
	}
	
	public void Continue()
	{
		// Buttons are disabled before finishing so they can't be clicked again while the modal
		// closes; Continue passes false and publishes CloseNewGameContextMenu, while Quit passes
		// true so the modal publishes NewGameSinglePlayerPressed after its out animation.
		ToggleButtons( false );
		myModal.Finish( false );
		EventBus.Instance.Publish<Jalbelio.SinglePlayer.MenuBarChannel.CloseNewGameContextMenu>( new Jalbelio.SinglePlayer.MenuBarChannel.CloseNewGameContextMenu() );
	}
	
	public void Quit()
	{
		ToggleButtons( false );
		myModal.Finish( true );
	}
	
	private void ToggleButtons( bool enabled )
	{
		continueButton.interactable = enabled;
		quitButton.interactable = enabled;
	}
}
