/*
 * Runs the new-leaderboard modal. Attach stores the modal view and sibling view model and listens
 * for the leaderboard provider, keeping its instance as a TowerLeaderboardManager. Show fills the
 * view model from the manager's last score, rank and reward and publishes
 * NewLeadearboardModalOpened. Touching close calls the view model's Play; overlay clicks do
 * nothing. Finish drops this object's bus listeners, stores the flag and finishes the modal view;
 * after the out animation a true flag publishes NewLeaderboardPlayPressed(false), and
 * NewLeadearboardModalClosed is published either way.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Leaderboard;
using Jalbelio.Currencies;
using Jalbelio.Modals;

public class NewLeaderboardMenuModal : MHMonoBehaviour, IModalEventListener
{ 
	private ModalViewModel myModalView;
	private NewLeaderboardMenuViewModel viewModel;
	
	private TowerLeaderboardManager ldbManager;
	
	private bool resetStack;
	

	public NewLeaderboardMenuModal()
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
		viewModel = GetComponent<NewLeaderboardMenuViewModel>();
		// The cast throws InvalidCastException if the provided leaderboard is not a
		// TowerLeaderboardManager; AtModalShow reads ldbManager, so this callback must have run
		// before show.
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>( this, ( StickyChannel.ProviderRequestAsync<LeaderboardBase> ev ) => 
		{
			ldbManager = (TowerLeaderboardManager)ev.instance;
		});
	}
	
	public void AtModalShow(ModalChannel.AtModalShow e)
	{
		viewModel.SetText( ldbManager.lastLeaderboardScore, ldbManager.lastLeaderboardRank, ldbManager.lastLeaderboardReward );
		viewModel.SetRewardAmount( ldbManager.lastLeaderboardReward );
		EventBus.Instance.Publish<LeaderboardChannel.NewLeadearboardModalOpened>( new LeaderboardChannel.NewLeadearboardModalOpened() );
	}
	
	public void AtModalClickOverlay( ModalChannel.AtModalClickOverlay e )
	{

	}
	
	public void AtModalClickClose( ModalChannel.AtModalTouchClose e )
	{
		viewModel.Play();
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
	}
	
	public void AtModalInAnimationFinished( ModalChannel.AtModalInAnimationFinished e )
	{
	}
	
	public void AtModalOutAnimationFinished( ModalChannel.AtModalOutAnimationFinished e )
	{
		if( resetStack )
		{
			EventBus.Instance.Publish<GameChannel.NewLeaderboardPlayPressed>( new GameChannel.NewLeaderboardPlayPressed(false));
		}
		EventBus.Instance.Publish<LeaderboardChannel.NewLeadearboardModalClosed>(new LeaderboardChannel.NewLeadearboardModalClosed());
	}
	#endregion
	
	public void Finish( bool resetStack )
	{
		EventBus.Instance.RemoveAllListeners(this);
		this.resetStack = resetStack;
		myModalView.Finish();
	}
}
