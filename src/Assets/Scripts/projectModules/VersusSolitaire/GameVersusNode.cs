using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.ResourceLoading;
using AlraVex;

namespace Jalbelio.VersusSolitaire
{
	/// <summary>
	/// The versus game: opens the versus game modal (GameVersus plays the rounds in it); a tournament started from the
	/// main menu's Play costs CoinsMHModule.play_quantity coins. Once a round ends and the
	/// tournament has its winner, it closes the game and continues with TournamentWinMetaScreen. A forfeit
	/// (QuitTournament) is left to VersusEndGameManager, which resets the stack.
	/// </summary>
	public class GameVersusNode : Node
	{
		/// <summary>
		/// Set from the sticky provider event. It stays null if the provider holds a manager that
		/// is not a VersusTournamentManager, and then no round end ever closes the game.
		/// </summary>
		private VersusTournamentManager tm;
		private bool startedFromMainMenu;

		public GameVersusNode()
		{
			// These listeners go on the global bus when the node is built rather than in Attach,
			// so both values are caught even while the node is not attached.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (ev) =>
			{
				tm = ev.instance as VersusTournamentManager;
			});
			EventBus.Instance.AddListener<TournamentChannel.TournamentOriginChanged>(this, (ev) =>
			{
				startedFromMainMenu = ev.origin == TournamentStartOrigin.MainMenu;
			});
		}

		public override bool IsValid(object args)
		{
			return true;
		}

		public override void Attach(MHScreen screen, object args)
		{
			destroyModalImmediatelyAtDetach = true;
			ignoreExitTransition = true;
			eventBus.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEnd);
			if (startedFromMainMenu)
			{
				// The flag is cleared before charging so that a main-menu start costs coins only
				// once. A later Attach charges nothing until the origin event says MainMenu again.
				startedFromMainMenu = false;
				// The quantity is negated to make a charge: a play_quantity of 100 publishes -100
				// coins.
				eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Coins>(-GetMHModule<CoinsMHModule>().play_quantity.AsInt, CurrencyUpdateSource.InGame));
			}
			AttachModalWithCallback(GetResourceSlug("GameModal"), screen);
		}

		public override void Deattach(MHScreen screen, object args)
		{
			eventBus.RemoveAllListeners<NavigationChannelTournament.TournamentRoundEnd>(this);
		}

		public override void Resume(object args)
		{
			EventBus.Instance.Publish(new GameChannel.GameModalResumed());
		}

		private void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
		{
			// A null gameResult is not treated as a forfeit and goes on to the winner check.
			if (e.gameResult != null && e.gameResult.GetResult() == ResultType.Forfeit)
			{
				return;
			}

			// the tournament counts the round's win right after this event: decide on the next frame
			MHObject.mono.StartCoroutine(AfterRoundCounted());
		}

		private IEnumerator AfterRoundCounted()
		{
			yield return null;

			// During the frame waited, the node may have been detached, or the manager or its
			// model may be gone.
			if (!isAttached || tm == null || tm.GetTournamentModel() == null)
			{
				yield break;
			}

			if (tm.GetTournamentModel().IsFinishedWithFinalePlayed())
			{
				// The listener is removed before publishing so that a further round end cannot
				// continue to the win screen a second time.
				eventBus.RemoveAllListeners<NavigationChannelTournament.TournamentRoundEnd>(this);
				eventBus.Publish(new NavigationChannel.Continue(new AlraVex.MHNavigationChannel.TournamentWinMetaScreen()));
				eventBus.Publish(new NavigationChannel.Close(screen));
			}
		}

		public override NodeResources GetResourcePaths()
		{
			List<ResourceOptions> paths = new List<ResourceOptions>();
			paths.Add(new ResourceOptions(GetResourceSlug("GameModal"), ResourceType.Required, 1));
			return new NodeResources(paths);
		}

		public override string GetFeatureSlug()
		{
			return "GameVersus";
		}
	}
}
