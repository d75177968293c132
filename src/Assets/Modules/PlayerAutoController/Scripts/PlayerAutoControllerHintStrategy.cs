/*
 * Plays an AI opponent in real time as a Unity coroutine: it asks the hint strategy for the next
 * legal move, waits a random delay, then tells the auto controller to carry it out and waits for
 * that controller's callback. Start launches the coroutine from the Stopped state, while Pause,
 * Resume and Stop only change the shared state field that the loop checks at the top of each pass.
 * Magic is tried every nrOfOperationsToUseMagic operations with a chance picked from the score gap
 * to the user player. When no hint is left, the magic hint cap is reached or the strategy is
 * stopped, Exit reports the opponent as stuck, padding an unstopped run to at least
 * min_stuck_seconds.
 */
using Jalbelio.Events;
using UnityEngine;
using Jalbelio.Base;
using System;
using System.Collections.Generic;
using System.Collections;

namespace AlraVex
{
    public class PlayerAutoControllerHintStrategy : BaseHintStrategy, IPlayerAutoControllerStrategy
    {
        /// <summary>
        /// Stopped, Playing or Paused; the coroutine polls it, so a change takes effect only at the
        /// next pass of the loop, after any delay already under way.
        /// </summary>
        protected PlayerAutoControllerStrategyState state;

        /// <summary>
        /// Seconds keyed by name; the constructor rejects a dictionary lacking any of the six keys
        /// read below.
        /// </summary>
        private Dictionary<string, float> minMaxTimings;
        /// <summary>
        /// Filled in asynchronously by the sticky provider event; GetPlayerMagicUsage reads it once
        /// magic is left, so it must have arrived before then.
        /// </summary>
        private UserManager userManager;
        /// <summary>
        /// Cleared before each controller request and set by WaitCallback; WaitForCallbackCoroutine
        /// loops until it is true.
        /// </summary>
        private bool isDoneWithCurrentCallback = false;
        /// <summary>
        /// One shared delegate handed to every controller call, so only one request can be pending
        /// at a time because they all share the same flag.
        /// </summary>
        private Action WaitCallback;

        public PlayerAutoControllerHintStrategy(IPlayerAutoController playerAutoController,
                                                Dictionary<string, float> minMaxTimings,
                                                HintPowerUp.HintStrategy hintStrategy,
                                                int magicCount,
                                                Dictionary<int[], int> chancesForMagic,
                                                int operationsCount)
        {
            this.playerAutoController = playerAutoController;
            this.minMaxTimings = minMaxTimings;
            this.hintStrategy = hintStrategy;
            this.localMagic = magicCount;
            this.magicChances = chancesForMagic;
            this.nrOfOperationsToUseMagic = operationsCount;

            if (!minMaxTimings.ContainsKey("min_move")  ||
                !minMaxTimings.ContainsKey("max_move")  ||
                !minMaxTimings.ContainsKey("extra_fake_operations") ||
                !minMaxTimings.ContainsKey("min_stuck_seconds") ||
                !minMaxTimings.ContainsKey("min_start") ||
                !minMaxTimings.ContainsKey("max_start"))
            {
                throw new UnityException("minMaxTimings must contain min and max value for random hint");
            }

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, ev =>
            {
                userManager = ev.instance;
            });

            state = PlayerAutoControllerStrategyState.Stopped;

            WaitCallback = () => { isDoneWithCurrentCallback = true; };
        }

        /// <summary>
        /// Only a Stopped strategy launches the coroutine; calling Start while Playing or Paused
        /// only logs.
        /// </summary>
        public void Start()
        {
            if (state == PlayerAutoControllerStrategyState.Stopped)
            {
                state = PlayerAutoControllerStrategyState.Playing;
                mono.StartCoroutine(StartRoutine());
            }
            else
            {
                Log("PlayerAutoControllerHintStrategy Start but current state is " + state);
            }
        }

        /// <summary>
        /// Only marks the state; the running coroutine sees Stopped at the top of its next pass and
        /// goes through Exit, which then skips its extra delays.
        /// </summary>
        public void Stop()
        {
            if (state != PlayerAutoControllerStrategyState.Stopped)
            {
                state = PlayerAutoControllerStrategyState.Stopped;
            }
            else
            {
                Log("PlayerAutoControllerHintStrategy Stop but current state is " + state);
            }
        }

        public void Pause()
        {
            if (state == PlayerAutoControllerStrategyState.Playing)
            {
                state = PlayerAutoControllerStrategyState.Paused;
            }
            else
            {
                Log("PlayerAutoControllerHintStrategy Pause but current state is " + state);
            }
        }

        public void Resume()
        {
            if (state == PlayerAutoControllerStrategyState.Paused)
            {
                state = PlayerAutoControllerStrategyState.Playing;
            }
            else
            {
                Log("PlayerAutoControllerHintStrategy Resume but current state is " + state);
            }
        }

        #region protected methods

        /// <summary>
        /// Ends at once without yielding if the flag is already set, as it is after controller
        /// calls that run their callback synchronously; otherwise it yields one frame at a time.
        /// </summary>
        private IEnumerator WaitForCallbackCoroutine()
        {
            while (!isDoneWithCurrentCallback)
            {
                Log("Waiting callback");
                yield return true;
            }
            yield break;
        }

        /// <summary>
        /// Each move takes two passes: a pass with no pending hint fetches one and waits a random
        /// move time, and the next pass, after rechecking the state, carries it out.
        /// </summary>
        private IEnumerator StartRoutine()
        {
            timeStarted = Time.time;

            ++operationCount;

            // Initial wait between min_start and max_start seconds before the first hint is
            // requested.
            yield return mono.StartCoroutine(Delay(UnityEngine.Random.Range(minMaxTimings["min_start"], minMaxTimings["max_start"])));

            while (true)
            {
                switch (state)
                {
                    case PlayerAutoControllerStrategyState.Paused:
                        // While paused, waits one random move time per pass and loops without
                        // fetching or executing anything.
                        yield return mono.StartCoroutine(Delay(GetRandomMoveTime()));
                        continue;

                    case PlayerAutoControllerStrategyState.Stopped:
                        yield return mono.StartCoroutine(Exit(true));
                        yield break;

                    case PlayerAutoControllerStrategyState.Playing:
                        // nothing to do here
                        break;

                    default:
                        throw new UnityException("PlayerAutoControllerHintStrategy : unknown state " + state.ToString());
                }

                if (nextHintMove == null)
                {
                    ++operationCount;

                    nextHintMove = hintStrategy.getAvailableHint();

                    yield return mono.StartCoroutine(Delay(GetRandomMoveTime()));

                    // No hint after the wait means no legal move, so the opponent exits as stuck.
                    if (nextHintMove == null)
                    {
                        yield return mono.StartCoroutine(Exit(true));
                        yield break;
                    }

                    continue;
                }
                else
                {
                    // The modulo needs a non-zero nrOfOperationsToUseMagic. Example: with 4, magic
                    // is considered only when the counter stands at a multiple of 4 as a fetched
                    // hint is about to run.
                    if (operationCount % nrOfOperationsToUseMagic == 0)
                    {
                        MagicUsage magicUsage = GetPlayerMagicUsage(testOverrideChangeRandomUseMagic);
                        if (magicUsage.CanUse)
                        {
                            Log("AI is using magic ");
                            // localMagic goes down before the request, whatever the board's
                            // AtFinish result turns out to be.
                            localMagic--;

                            isDoneWithCurrentCallback = false;
                            // The strategy then waits until the board's AtFinish handling runs the
                            // callback.
                            playerAutoController.UseMagicAtChance(magicUsage.Probability, WaitCallback);
                            yield return mono.StartCoroutine(WaitForCallbackCoroutine());
                        }
                        else
                        {
                            Log("AI will not use magic!");
                        }
                    }

                    switch (nextHintMove.GetHintType())
                    {
                        case HintPowerUp.HintType.Magic:
                            // Magic hints count toward deckResetMaxCount; once the count reaches
                            // it the opponent exits as stuck instead of drawing, otherwise the
                            // hint is played as a card draw.
                            ++deckResetTriggeredCount;
                            if (deckResetTriggeredCount >= deckResetMaxCount)
                            {
                                yield return mono.StartCoroutine(Exit(true));
                                yield break;
                            }

                            isDoneWithCurrentCallback = false;
                            playerAutoController.DrawCard(WaitCallback);
                            yield return mono.StartCoroutine(WaitForCallbackCoroutine());
                            break;

                        case HintPowerUp.HintType.DrawCard:
                            isDoneWithCurrentCallback = false;
                            playerAutoController.DrawCard(WaitCallback);
                            yield return mono.StartCoroutine(WaitForCallbackCoroutine());
                            break;

                        case HintPowerUp.HintType.CardMove:
                            var cards = new List<Card>();
                            cards.Add(nextHintMove.GetCard());

                            isDoneWithCurrentCallback = false;
                            playerAutoController.MoveCards(cards, nextHintMove.GetSource(), nextHintMove.GetDestination(), WaitCallback);
                            yield return mono.StartCoroutine(WaitForCallbackCoroutine());
                            break;

                        case HintPowerUp.HintType.ResetDeck:
                            isDoneWithCurrentCallback = false;
                            playerAutoController.ResetDeck(false, WaitCallback);
                            yield return mono.StartCoroutine(WaitForCallbackCoroutine());
                            break;

                        default:
                            Logger.Error("AIHINT got hint type not implemented");
                            break;
                    }

                    // Cleared after any hint type, including unknown ones, so the next pass
                    // fetches a fresh hint.
                    nextHintMove = null;
                }
                ++operationCount;

                yield return mono.StartCoroutine(Delay(GetRandomMoveTime()));
            }
        }

        private IEnumerator Delay(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }

        private IEnumerator Exit(bool withStuck)
        {
            ++operationCount;

            // The padding applies only to a run that ends on its own; a stopped strategy reports
            // at once.
            if (state != PlayerAutoControllerStrategyState.Stopped)
            {
                // Extra delay of one random move time scaled by extra_fake_operations.
                yield return mono.StartCoroutine(Delay(GetRandomMoveTime() * minMaxTimings["extra_fake_operations"]));

                // Holds the time elapsed since StartRoutine began. Example: min_stuck_seconds 30
                // after 12 elapsed seconds gives a further 18-second wait.
                float timeToWaitMinimum = Time.time - timeStarted;
                if (timeToWaitMinimum < minMaxTimings["min_stuck_seconds"])
                {                    
                    yield return mono.StartCoroutine(Delay(minMaxTimings["min_stuck_seconds"] - timeToWaitMinimum));                    
                }
            }

            Log("AIHINT",
                "Exit with stuck",
                withStuck.ToString(),
                (Time.time - timeStarted).ToString() + " seconds ",
                operationCount + " operations",
                playerAutoController.GetCardsSentToFoundation() + " cardsSentToFoundation");

            isDoneWithCurrentCallback = false;
            // The controller's SetStuck records the stuck state only when enabled and fewer than
            // 52 foundation moves were made, but it always runs the callback.
            playerAutoController.SetStuck(withStuck, WaitCallback);
            yield return mono.StartCoroutine(WaitForCallbackCoroutine());

            yield break;
        }

        private float GetRandomMoveTime()
        {
            // Float Random.Range, so the result lies between min_move and max_move inclusive.
            return UnityEngine.Random.Range(minMaxTimings["min_move"], minMaxTimings["max_move"]);
        }

        private MagicUsage GetPlayerMagicUsage(bool ignoreChances = false)
        {
            MagicUsage magicUsage;
            magicUsage = new MagicUsage();

            // With no magic left, returns the MagicUsage exactly as constructed, without reading
            // the user player.
            if (localMagic == 0)
            {
                return magicUsage;
            }

            Player userPlayer = userManager.userPlayer;
            // Positive when the user player is ahead of this AI.
            int scorediff = userPlayer.gameData.GetPlayerScore() - playerAutoController.GetPlayer().gameData.GetPlayerScore();
            int chance = GetChanceForScoreDifference(scorediff);

            if (ignoreChances)
                Log("Ignoring Chance random - use magic - set to true forced.");

            // Random.Range on ints excludes 100, so rolls run from 0 to 99; example: a chance of
            // 25 passes on 26 of the 100 values, and a chance of 0 never passes unless forced.
            magicUsage.CanUse = ignoreChances ? true : (UnityEngine.Random.Range(0, 100) <= chance && chance != 0);
            magicUsage.Probability = chance;

            return magicUsage;
        }

        /// <summary>
        /// Scans every score range; if several contain scoreDiff, the one enumerated last wins, and
        /// no match gives 0.
        /// </summary>
        protected int GetChanceForScoreDifference(int scoreDiff)
        {
            int chance = 0;
            foreach (int[] scores in magicChances.Keys)
            {
                if (IntIsInRange(scoreDiff, scores[0], scores[1]))
                {
                    chance = magicChances[scores];
                }
            }

            return chance;
        }
        #endregion
    }
}
