/*
 * Manages card shadows on the board. It waits for the global game-start event, then subscribes to
 * that game's board bus. There, AddShadow spawns a pooled shadow for a card and RemoveShadow hands
 * it back. Active shadows are tracked per card so that removal and teardown can release them.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using UnityEngine;

namespace AlraVex
{
    public class SolitaireBoardCardShadows : MHMonoBehaviour
    {
        private const string TAG = "SolitaireBoardShadow";
        protected IEventBus userBoardBus;

        /// <summary>
        /// Keyed by card, with one shadow per card. A second AddShadow for the same card makes
        /// Dictionary.Add throw, after that shadow has already been spawned and parented.
        /// </summary>
        protected Dictionary<Card, CardShadow> activeShadows = new Dictionary<Card, CardShadow>();
        protected GameObject shadowPrefab { get { return ResourceLoader.LoadPrefab("Card", "CardShadow"); } }

        void Start()
        {
            base.Start();
            AddListeners();
            InitPool();
        }

        void OnDestroy()
        {
            eventBus.RemoveAllListeners(this);
            if (userBoardBus != null)
                userBoardBus.RemoveAllListeners(this);
            foreach (var pair in activeShadows)
            {
                pair.Value.ReleaseObject();
            }
        }

        void AddListeners()
        {
            eventBus.AddListener<GameChannel.StartGame>(this, AtGameStart);
        }

        void AtGameStart(GameChannel.StartGame e)
        {
            // The board bus only exists once a game starts, so the shadow handlers are registered
            // here rather than in Start.
            userBoardBus = e.boardBus;
            userBoardBus.AddListener<SolitaireBoardCardShadowsChannel.AddShadow>(this, AtAddShadow);
            userBoardBus.AddListener<SolitaireBoardCardShadowsChannel.RemoveShadow>(this, AtRemoveShadow);
        }


        /// <summary>
        /// Static, so the pool is warmed with 10 shadows once across all instances rather than once
        /// per board.
        /// </summary>
        private static bool hasPool = false;
        private void InitPool()
        {
            if (hasPool)
                return;
            PoolManager.WarmPool(shadowPrefab, 10);
            hasPool = true;
        }

        void AtAddShadow(SolitaireBoardCardShadowsChannel.AddShadow e)
        {
            GameObject shadow = PoolManager.SpawnObject(shadowPrefab);
            if (shadow == null)
            {
                Log(TAG,"Could not create shadow!");
                return;
            }
            shadow.SetActive(true);
            shadow.transform.SetParent(transform);
            // Resetting the local transform after reparenting clears any position, scale or
            // rotation left on a reused pooled object before Show places it.
            GameObjectHelper.ResetLocalPositionScaleRotation(shadow, false);

            CardShadow shadowComponent = shadow.GetComponent<CardShadow>();
            activeShadows.Add(e.card, shadowComponent);
            shadowComponent.Show(e.shadowBounds, e.target);
        }

        void AtRemoveShadow(SolitaireBoardCardShadowsChannel.RemoveShadow e)
        {
            if (!activeShadows.ContainsKey(e.card))
            {
                Log(TAG,"Remove shadow for card " + e.card + " but no shadow found!");
                return;
            }
            activeShadows[e.card].Hide();
            activeShadows.Remove(e.card);
        }
    }
}
