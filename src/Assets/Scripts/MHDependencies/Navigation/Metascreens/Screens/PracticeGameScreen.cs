/*
 * Navigation node for the practice game. Its constructor asks the global bus for the tournament
 * manager and the FTUE storage. IsValid admits the node only while the main FTUE is unfinished,
 * and as a side effect it starts the practice match. Attach opens the game modal and announces
 * round start. The round-end handler routes to the end screen, or resets the stack on a forfeit
 * when the v2 FTUE flag is off.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Navigation;
using AlraVex;
using Jalbelio.Framework.FTUE;
using Jalbelio.Base;
using Jalbelio.Currencies;

namespace Jalbelio.Navigation
{
	public class PracticeGameNode : Node
	{
		TournamentManager tm;
		IFtueStorage sm;
		FtueMHModule ftueModule = MHObject.GetMHModule<FtueMHModule>();

		public PracticeGameNode()
		{
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (ev) =>
			{
				tm = ev.instance as TournamentManager;
			});

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, (ev) =>
			{
				sm = ev.instance;
			});
		}

		public override bool IsValid(object args)
		{
			bool result = false;

			if (sm == null)
			{
				// Without storage the result stays false, and the error is only logged.
				Debug.LogError("PracticeGameNode is missing StatsManager");
			}
			else
			{
				result = !sm.HasFinished("main");
			}

			// The match is started inside the validity check, so each successful IsValid call runs
			// StartPracticeMatch and ResetCooldown again.
			if(result && tm != null)
			{
				tm.StartPracticeMatch();
				tm.ResetCooldown();
				// With the v2 flag off, the FTUE step is set to 2 here. With it on,
				// PayOutUserAtPracticeEnd sets the step after the round ends, along with the Magic
				// reward.
				if (ftueModule == null || !ftueModule.ftue_v2_enabled.AsBool)
                {
					sm.SetStepFor(2, "main");
				}
			}

			return result;
		}

		public override void Attach(MHScreen screen, object args)
		{
			destroyModalImmediatelyAtDetach = true;
			ignoreExitTransition = true;
			eventBus.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtPracticeRoundEnd);
			AttachModalWithCallback(new FeatureSkinElementSlugs("GameModal", "GameModal"), screen);

			EventBus.Instance.Publish(new NavigationChannel.Open( new MHNavigationChannel.GameStartMetaScreen()));
			EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundStart());
		}
		
		public override void Deattach(MHScreen screen, object args)
		{
			EventBus.Instance.RemoveAllListeners(this);
		}

		public override void Resume(object args)
		{
			EventBus.Instance.Publish(new GameChannel.GameModalResumed());
		}
		public void AtPracticeRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
		{
			// Listeners are removed first so that a round end is handled only once.
			eventBus.RemoveAllListeners(this);
            if(ftueModule != null && ftueModule.ftue_v2_enabled.AsBool == true)
            {
				PayOutUserAtPracticeEnd();
				eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.GameEndMetaScreen(), e.gameResult));
				eventBus.Publish(new NavigationChannel.Close(screen));
			}
			else 
			{
                if (e.gameResult.GetResult() == ResultType.Forfeit)
                {
                    EventBus.Instance.Publish(new NavigationChannel.ResetStack());
                }
                else
                {
                    eventBus.Publish(new NavigationChannel.Open(new MHNavigationChannel.GameEndMetaScreen(), e.gameResult));
                    eventBus.Publish(new NavigationChannel.Close(screen));
					eventBus.Publish(new CurrenciesChannel.CheckAvailableCurrency<Currency.Magic>());
				}
			}
        }
		public void PayOutUserAtPracticeEnd()
        {
			// Paying is skipped once main is finished, and the reward amount comes from the FTUE
			// module's ftue_finished_reward setting.
			if (ftueModule != null && ftueModule.ftue_v2_enabled.AsBool == true && !sm.HasFinished("main"))
			{
				eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(ftueModule.ftue_finished_reward.AsInt, CurrencyUpdateSource.FTUEReward));
				sm.SetStepFor(2, "main");
			}
		}

		public override string GetFeatureSlug()
		{
			return "practice_game";
		}
	}
}
