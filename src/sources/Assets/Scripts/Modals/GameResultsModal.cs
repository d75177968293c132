using System;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Modals;
using AlraVex;
using Jalbelio.Navigation;
using UnityEngine;

/// <summary>
/// This modal script is responsable for showing the game results 
/// Takes care of modal event listeners and doing the main task
/// </summary>
public class GameResultsModal : MHMonoBehaviour, IModalEventListener
{
	/// <summary>
	/// reference to view model instance of this modal, inherited from interface, filled in attach event
	/// </summary>
	public ModalViewModel myModalView;
	
	private IGameResultsVM viewModel;
	private TournamentManager tm;
	
	
    /// <summary>
    /// At the attach to modal event, we fill in the modalViewModel,
    /// get the results view model and the tournament manager, etc..
    /// </summary>
    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        this.myModalView = e.modalViewModel; //fill in the modalViewModel
        viewModel = gameObject.GetComponentInChildren<IGameResultsVM>();

        // The tournament manager arrives through the sticky provider, and tm stays null until this
        // handler runs.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this,
	        delegate (StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev)
	        {
		        tm = ev.instance as TournamentManager;
	        });
        
        EventBus.Instance.AddListener<TournamentChannel.GameResultsModalFinished>(this,
	        AtGameResultsModalFinished);


    }

    public void AtGameResultsModalFinished(TournamentChannel.GameResultsModalFinished ev)
    {
	    bool isPractice = false;
	    
	    try
	    {
		    // Practice means a manager with a practice game but no current tournament. If this
		    // throws, isPractice stays false.
		    if (tm != null && tm.GetCurrentTournamentModel() == null && tm.GetPracticeGameModel() != null)
		    {
			    isPractice = true;
		    } 
	    }
	    catch (Exception e)
	    {
		    Debug.LogException(e);
	    }

	    // An interstitial shows only after a non-losing, non-practice round of a tournament whose
	    // finale hasn't been played, and only when one is available.
	    if (!ev.result.IsAnyLose() && !isPractice && !tm.GetCurrentTournamentModel().IsFinishedWithFinalePlayed() &&
	        CrossPromo.RenlaLor.GetInstance().HasAnyValidInterstitials(CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_AFTER_ROUND))
	    {
		    CrossPromo.RenlaLor.GetInstance().ShowAnyInterstitialType(CrossPromo.MHxPromo.PlacementZone.INTERSTITIAL_AFTER_ROUND);
	    }
	    
	    try
	    {
		    // Avatars are released before the modal finishes. Failures are logged, so the magic
		    // check below still runs.
		    AlraVex.AvatarView[] avatars = transform.GetComponentsInChildren<AlraVex.AvatarView>(true);
		    foreach (var avatarView in avatars)
		    {
			    avatarView.ReleaseObject();
		    }

		    myModalView.Finish();
	    }
	    catch (Exception e)
	    {
		    Debug.LogException(e);
	    }
	    
	    
	    try
	    {
		    // Stays 0 unless the callback runs during Publish, and at 0 the redirect below is
		    // skipped.
		    int currentMagic = 0;
		    
		    EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(
			    new CurrenciesChannel.UserAvailableCurrency(magic => { currentMagic = magic; })));


		    // After a loss outside practice, with magic left, the navigation stack resets to the
		    // after-lose meta screen.
		    if (ev.result.IsAnyLose() && currentMagic > 0 && !isPractice)
		    {
			    EventBus.Instance.Publish(new NavigationChannel.ResetStack(new MHNavigationChannel.AfterLoseTournamentMetaScreen()));
		    }
	    }
	    catch (Exception e)
	    {
		    Debug.LogException(e);
	    }
    }

    /// <summary>
    /// The main function of this modal, a method from IModalEventListener
    /// you should do here init of your viewmodel and everything that shows the 
    /// state that't model is representing!
    /// </summary>
    /// <param name="e"></param>
    public void AtModalShow(ModalChannel.AtModalShow e)
    {
        viewModel.Init();
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
    {
	    // Tapping the overlay speeds up the result animations.
	    viewModel.SpeedUpAnimations();
    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
    {
    }

    public void AtModalHide(ModalChannel.AtModalHide e)
    {
    }

    /// <summary>
    /// called when a modal is detached. 
    /// make sure you remove all your listeners here!
    /// </summary>
    /// <param name="e"></param>
    public void AtModalDetach(ModalChannel.AtModalDetach e)
    {
        //REMOVING ALL EVENT LISTENERS WHEN DETACHED
        EventBus.Instance.RemoveAllListeners(this);
    }

    public void AtModalEnter(ModalChannel.AtModalEnter e) { }

    public void AtModalExit(ModalChannel.AtModalExit e) { }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) { }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }

    public void OnDestroy()
    {
        // Listeners are removed again here so they go even when the object is destroyed without a
        // detach.
        EventBus.Instance.RemoveAllListeners(this); // don't forget to always remove the listeners
    }
}
