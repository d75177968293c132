/*
 * Navigation node for a game round. Its constructor listens for MagicManager and UserManager
 * providers on the global bus. Attach loads the GameModal, opens the game start screen, stamps the
 * tournament cooldown start and announces the round start. When the round ends, the result picks
 * which tournament screen comes next. The node then removes its listeners, opens the game end
 * screen, closes its own screen and may queue the magic shop. GetResourcePaths lists the prefabs
 * and pool sizes that must be loaded before the node is shown.
 */
using System.Collections.Generic;
using Jalbelio.Navigation;
using Jalbelio.ResourceLoading;
using Jalbelio.Base;
using static AlraVex.MHNavigationChannel;
using AlraVex;
using Jalbelio.Modals;
using Jalbelio.Framework.FTUE;
using Jalbelio.Events;
using Jalbelio.Currencies;
using static Jalbelio.Currencies.Currency;
using static Jalbelio.Events.StickyChannel;

namespace Jalbelio.Navigation
{
	public class GameNode : Node
	{
		MagicManager mm;
		UserManager userManager;
		
		public GameNode()
		{
			// These references stay unset until a provider answers. The round-end handler logs an
			// error when the MagicManager is missing.
			EventBus.Instance.AddListener<ProviderRequestAsync<MagicManager>>(this, delegate (ProviderRequestAsync<MagicManager> ev) {
				mm = ev.instance;
			});

			EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this, delegate (ProviderRequestAsync<UserManager> ev) {
				userManager = ev.instance;
			});
		}


		public override bool IsValid(object args)
		{
			return true;
		}


		public override void Attach(MHScreen screen, object args)
		{
			// The modal is destroyed at detach and the exit transition is skipped.
			destroyModalImmediatelyAtDetach = true;
			ignoreExitTransition = true;

			eventBus.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEnd);
			AttachModalWithCallback(GetResourceSlug("GameModal"), screen);
			EventBus.Instance.Publish(new NavigationChannel.Open(new GameStartMetaScreen()));

			// This listener is on the global bus, not the node's bus. Deattach does not remove it.
			EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, delegate (ProviderRequestAsync<BaseTournamentManager> e) {
				// The cooldown start is a Unix timestamp in seconds taken when the provider
				// answers.
				e.instance.SetCooldownTimeStarted(DateTimeUtil.GetUnixTimestamp());
			});

			EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundStart());
		}


		public override void Deattach(MHScreen screen, object args)
		{
			eventBus.RemoveAllListeners(this);
		}


		public override void Resume(object args)
		{
			EventBus.Instance.Publish(new GameChannel.GameModalResumed());
		}

		public void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
		{
			Logger.Info("[NavMgr] AtTournamentRoundEnd result " + e.gameResult.GetResult() + " next round =  " + e.tournament.GetRoundNumber() + " isFinished " + e.tournament.IsFinishedWithFinalePlayed());

			//needed to see if we are going to close the app so there is no point in showing the stuff if we have magic
			int currentMagic = 0;
			EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Magic>(new CurrenciesChannel.UserAvailableCurrency(delegate(int magic) {
				currentMagic = magic;
			})));

			switch (e.gameResult.GetResult())
			{
				case ResultType.Draw:
				{
					// A draw continues with another round screen.
					eventBus.Publish(new NavigationChannel.Continue(new TournamentRoundScreen()));
					break;
				}
				case ResultType.Won:
				case ResultType.Won4K:
				{
					// A win leads to the tournament win screen once the finale has been played,
					// and to the tournament screen otherwise.
					if (e.tournament.IsFinishedWithFinalePlayed())
					{
						eventBus.Publish(new NavigationChannel.Continue(new TournamentWinMetaScreen()));
					}
					else
					{
						eventBus.Publish(new NavigationChannel.Continue(new TournamentMetaScreen()));
					}
					break;
				}

				case ResultType.Lost :
				case ResultType.Lost4K:
				case ResultType.Abandon:
				{
						// After a loss or abandon, the after-lose screen is queued only when the
						// count is 0. The game end screen below opens in either case.
						if (currentMagic == 0)
						{
							eventBus.Publish(new NavigationChannel.Continue(new AfterLoseTournamentMetaScreen()));
						}
					break;
				}

				case ResultType.Forfeit:
				{
					// A forfeit resets the navigation and returns early. The listeners are kept,
					// and no end screen or shop is shown.
					EventBus.Instance.Publish(new NavigationChannel.CloseTransitionsAndResetStack());
					return;
				}

				case ResultType.DisconectedLose:
				default:
				{
					// A disconnected loss and any value not listed here throw.
					throw new UnityEngine.UnityException("Unknown Result type " + e.gameResult.GetResult());
				}
			}
			// Listeners are removed before the end screen opens, so a second round-end event for
			// this node is not handled.
			eventBus.RemoveAllListeners(this);
			eventBus.Publish(new NavigationChannel.Open(new GameEndMetaScreen(), e.gameResult));
			eventBus.Publish(new NavigationChannel.Close(screen));

			if (mm == null) {
				UnityEngine.Debug.LogError("GameNode does not have MagicManager reference");
			}
			else {
				// This is true when the MagicManager reports exactly 0.
				bool magicAvailable = mm.GetAvailableMagic() == 0;
				bool userIsNotPayer = userManager.UserPayingStatus == DRADAFEN.PayingStatus.nonPayer;
				// Rounds count from 0. For example, with 4 rounds the last round is number 3.
				bool userFinishTheLastRound = e.lastPlayedRoundNumber == (e.tournament.GetNumberOfRounds() - 1);
				bool userWon = e.gameResult.GetResult() == ResultType.Won || e.gameResult.GetResult() == ResultType.Won4K;

				if (magicAvailable) {
					// Payers always get the shop queued. Non-payers get it only after winning the
					// last round. For example, a non-payer who wins round 3 of 4 gets the shop,
					// but one who wins round 2 does not.
					if (!userIsNotPayer || (userIsNotPayer && userWon && userFinishTheLastRound)) {
						Logger.Info("PUT ZERO MAGIC SHOP in queue");
						EventBus.Instance.Publish(new NavigationChannel.Continue(new MagicShopMetaScreen()));
					}
				}
			}
		}

		public override NodeResources GetResourcePaths()
		{
			List<ResourceOptions> fixedResources = new List<ResourceOptions>();

			fixedResources.Add(new ResourceOptions(GetResourceSlug("GameModal"), ResourceType.Required, 1));
			fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoard"), ResourceType.Required, 1));
			fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoardOpponent"), ResourceType.Required, 1));
			// Required entries load one fixed instance. Pooled entries pre-create the given count
			// in a pool.
			fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "PlayerFoundation"), ResourceType.Pooled, 2));
			fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "GameboardPiles"), ResourceType.Pooled, 1));
			fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("DeckContainer", "DeckContainer"), ResourceType.Pooled, 1));
			fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("ScoreText", "ScoreTextContainer"), ResourceType.Required, 1));
			fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("FloatingScores", "ScoreAnimationGenerator"), ResourceType.Pooled, 2));
			fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "PlayersNamesContainer"), ResourceType.Pooled, 1));

			fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("Card", "Card"), ResourceType.Pooled, 58));
			fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("Pile", "Pile"), ResourceType.Pooled, 30));
			fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("Avatar", "Avatar"), ResourceType.Pooled, 20));
			fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("FloatingScores", "ScoreAnimationNumber"), ResourceType.Pooled, 15));

			FtueMHModule ftue = MHObject.GetMHModule<FtueMHModule>();
			// The tutorial pieces are added only when the FTUE module exists and its v2 flag is
			// on.
			if (ftue != null && ftue.ftue_v2_enabled.AsBool)
			{
				fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("TutorialModal", "TutorialBubble"), ResourceType.Pooled, 3));
				fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("TutorialModal", "TapHintAnimation"), ResourceType.Pooled, 3));
				fixedResources.Add(new ResourceOptions(new FeatureSkinElementSlugs("TutorialModal", "DummyClicker"), ResourceType.Pooled, 3));
			}

			return new NodeResources(fixedResources);
		}

		public override string GetFeatureSlug()
		{
			return "GameModal";
		}
	}
}
