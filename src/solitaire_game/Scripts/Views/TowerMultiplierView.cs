/*
 * Shows the tower score multiplier as text such as "x3" and plays the "UpdateMultiplier"
 * animations in its children when that text changes. It refreshes when the storage provider
 * arrives, at each round start and on enable. It does nothing until both the storage and the score
 * module are set, and it removes its listeners on destroy.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
    public class TowerMultiplierView : MHMonoBehaviour
    {
        public Text roundNumberText;

        private PlayerStorageTowerBase storage;
        private TowerScoreMHModule module;

        void Start()
        {
            module = GetMHModule<TowerScoreMHModule>();

			EventBus.Instance.AddListener<ProviderRequestAsync<PlayerStorageTowerBase>>(this, e =>
			{
                storage = e.instance;
                UpdateRoundNumber();
            });

            EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, e =>
			{
                UpdateRoundNumber();
            });
        }

        void OnEnable()
        {
            // Unity calls OnEnable before Start, so on the first enable both fields are still null
            // and this call does nothing.
            UpdateRoundNumber();
        }

        void OnDestroy()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void UpdateRoundNumber()
        {
            if (storage != null && module != null)
            {
                int multiplier = module.GetMultiplier(storage.RoundCurrent, storage.ScoreMultiplierAfterReset);
                string text = "x" + multiplier;
                string oldText = roundNumberText.text;
                roundNumberText.text = text;

                // Comparing with the old text keeps an enable or a round start that leaves the
                // multiplier unchanged from replaying the animation.
                if (roundNumberText.text != oldText)
                    AnimationHelper.StartAllAnimationsInChildren(gameObject, "UpdateMultiplier");
            }
        }
    } // class
} // namespace
