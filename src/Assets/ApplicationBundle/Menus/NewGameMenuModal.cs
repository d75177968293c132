/*
 * Listens to the new-game menu modal's lifecycle. Attach stores the modal view and the sibling
 * NewGameMenuViewModel; show publishes OpenNewGameContextMenu(false); exit publishes
 * CloseNewGameContextMenu. Overlay and close clicks both go to the view model's Continue. Finish
 * records a flag and finishes the modal view, and once the out animation ends a true flag
 * publishes NewGameSinglePlayerPressed(false). Finish and the click handlers rely on attach having
 * run first, since they use the references it stores.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.SinglePlayer;
using Jalbelio.Modals;

public class NewGameMenuModal : MHMonoBehaviour, IModalEventListener
{ 
	private ModalViewModel myModalView;
	private NewGameMenuViewModel viewModel;
	
	/// <summary>
	/// Set only by Finish and read when the out animation finishes; false until Finish(true) is
	/// called.
	/// </summary>
	private bool resetStack;

	public NewGameMenuModal()
	{
	}
	
	private void Start()
    {
        base.Start();
    }
	
	#region IModalEventListener implementation
	public void AtModalAttach(ModalChannel.AtModalAttach e)
	{
		myModalView = e.modalViewModel;
		viewModel = GetComponent<NewGameMenuViewModel>();
	}
	
	public void AtModalShow(ModalChannel.AtModalShow e)
	{
		EventBus.Instance.Publish<Jalbelio.SinglePlayer.MenuBarChannel.OpenNewGameContextMenu>( new Jalbelio.SinglePlayer.MenuBarChannel.OpenNewGameContextMenu(false) );
	}
	
	public void AtModalClickOverlay( ModalChannel.AtModalClickOverlay e )
	{
		viewModel.Continue();
	}
	
	public void AtModalClickClose( ModalChannel.AtModalTouchClose e )
	{
		viewModel.Continue();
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
		EventBus.Instance.Publish<Jalbelio.SinglePlayer.MenuBarChannel.CloseNewGameContextMenu>( new Jalbelio.SinglePlayer.MenuBarChannel.CloseNewGameContextMenu() );
	}
	
	public void AtModalInAnimationFinished( ModalChannel.AtModalInAnimationFinished e )
	{
	}
	
	public void AtModalOutAnimationFinished( ModalChannel.AtModalOutAnimationFinished e )
	{
		if( resetStack )
		{
			EventBus.Instance.Publish<GameChannel.NewGameSinglePlayerPressed>( new GameChannel.NewGameSinglePlayerPressed(false));
		}
	}
	#endregion
	
	public void Finish( bool resetStack )
	{
		this.resetStack = resetStack;
		myModalView.Finish();
	}
}
