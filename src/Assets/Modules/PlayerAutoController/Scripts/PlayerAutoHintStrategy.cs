/*
 * Plays a whole AI game synchronously inside Start, without delays or coroutines: it alternately
 * asks the hint strategy for a move and carries it out through the auto controller until the
 * operation counter passes maxOperationCount or no hint remains. The full constructor enables
 * magic, rolled at fixed operation counts from a table of chances reduced by the AI level,
 * followed by an optional series of extra magic rolls after the main loop; the short constructor
 * turns magic off. A non-zero seed makes the Unity random rolls repeatable during the run and is
 * replaced by a fresh seed afterwards. Stop, Pause and Resume only log, since the run finishes
 * before Start returns.
 */
using Jalbelio.Events;
using UnityEngine;
using Jalbelio.Base;
using System;
using System.Collections.Generic;

namespace AlraVex
{
    public class PlayerAutoHintStrategy : BaseHintStrategy, IPlayerAutoControllerStrategy
    {
        /// <summary>
        /// -1 means no fixed level, so magic chances are reduced by the AI player's own level
        /// instead.
        /// </summary>
        private int fixedAiLevel = -1;

        private bool useMagic;
        private int maxOperationCount;
        private Dictionary<int, int> aiLevelMagicChance;

        private int extraMagicOperationCount = 0;
        private List<int> extraMagicAiLevelChances;

        /// <summary>
        /// When true, the game ends with a forced deck reset, either in Exit or after the main
        /// loop.
        /// </summary>
        private bool resetDeckAtEnd = true;
        /// <summary>
        /// 0 leaves the Unity random state untouched.
        /// </summary>
        private int randomSeed = 0;

        public PlayerAutoHintStrategy(IPlayerAutoController playerAutoController,
                                      HintPowerUp.HintStrategy hintStrategy,
                                      int magicCount,
                                      Dictionary<int, int> aiLevelMagiChances,
                                      int magicOperationsCount,
                                      int maxOperationCount,
                                      int fixedAiLevel,
                                      int extraMagicOperationCount,
                                      List<int> extraMagicAiLevelChances,
                                      bool resetDeckAtEnd,
                                      int randomSeed = 0)
        {
            this.playerAutoController = playerAutoController;
            this.hintStrategy = hintStrategy;
            this.localMagic = magicCount;
            this.aiLevelMagicChance = aiLevelMagiChances;
            this.nrOfOperationsToUseMagic = magicOperationsCount;
            this.maxOperationCount = maxOperationCount;

            this.fixedAiLevel = fixedAiLevel;

            this.extraMagicOperationCount = extraMagicOperationCount;
            this.extraMagicAiLevelChances = extraMagicAiLevelChances;

            this.useMagic = true;

            this.resetDeckAtEnd = resetDeckAtEnd;

            this.randomSeed = randomSeed;
        }

        /// <summary>
        /// Magic-free variant: nrOfOperationsToUseMagic is 1, fixedAiLevel stays -1 and randomSeed
        /// 0, and the magic tables are never read because every path that reads them is guarded by
        /// useMagic.
        /// </summary>
        public PlayerAutoHintStrategy(IPlayerAutoController playerAutoController,
                                      HintPowerUp.HintStrategy hintStrategy,
                                      int maxOperationCount,
                                      bool resetDeckAtEnd)
        {
            this.playerAutoController = playerAutoController;
            this.hintStrategy = hintStrategy;
            this.maxOperationCount = maxOperationCount;
            this.nrOfOperationsToUseMagic = 1;
            this.useMagic = false;
            this.resetDeckAtEnd = resetDeckAtEnd;
        }

        #region interface (IPlayerAutoControllerStrategy)

        public void Start()
        {
            Run(maxOperationCount);
        }

        public void Stop()
        {
            Log("Stub method : Strategy cannot be stopped!");
        }

        public void Pause()
        {
            Log("Stub method : Strategy cannot be paused!");
        }

        public void Resume()
        {
            Log("Stub method : Strategy cannot be resumed!");
        }

        #endregion

        #region helper

        /// <summary>
        /// Each pass either fetches a hint or executes the pending one, and both add one to
        /// operationCount, so moveCount bounds fetches and executions together. Example: from a
        /// counter of 0 with moveCount 10, the loop runs eleven passes, six fetches and five moves,
        /// and the last fetched hint is left unplayed.
        /// </summary>
        protected void Run(int moveCount)
        {
            // Seeding happens only with magic on, so the magic rolls repeat for the same seed.
            if (useMagic && randomSeed != 0)
            {
                UnityEngine.Random.InitState(randomSeed);
            }
            
            timeStarted = Time.time;
            while (operationCount <= moveCount)
            {
                if (useMagic)
                {
                    // Checked at the top of every pass, before a fetch or a move, skipping a
                    // counter of 0; each counter reached that is a multiple of
                    // nrOfOperationsToUseMagic must be a key of aiLevelMagicChance, or
                    // GetPlayerMagicUsage throws.
                    if (operationCount != 0 && operationCount % nrOfOperationsToUseMagic == 0)
                    {
                        MagicUsage magicUsage = GetPlayerMagicUsage(operationCount, testOverrideChangeRandomUseMagic);
                        if (magicUsage.CanUse)
                        {
                            localMagic--;
                            // No callback is passed, so the controller's magic request is not
                            // waited for.
                            playerAutoController.UseMagicAtChance(magicUsage.Probability);
                        }
                    }
                }

                if (nextHintMove == null)
                {
                    ++operationCount;

                    nextHintMove = hintStrategy.getAvailableHint();

                    if (nextHintMove == null)
                    {
                        // No legal move left: Exit logs and may reset the deck, and Run returns
                        // without the extra magic pass or the reseed.
                        Exit(true);
                        return;
                    }
                }
                else
                {
                    ++operationCount;

                    DoNextHintMove();

                    nextHintMove = null;

                    // DoNextHintMove has already run Exit when this cap is reached, so Run only
                    // needs to return.
                    if (deckResetTriggeredCount >= deckResetMaxCount)
                    {
                        return;
                    }
                }
            }

            if (useMagic)
            {
                if (extraMagicOperationCount != 0)
                {
                    // Extra rolls are numbered from 1; extraMagicAiLevelChances needs at least
                    // extraMagicOperationCount entries or the roll throws.
                    for (int i = 1; i <= extraMagicOperationCount; i++)
                    {
                        MagicUsage magicUsage = GetPlayerExtraMagicUsage(i, testOverrideChangeRandomUseMagic);
                        if (magicUsage.CanUse)
                        {
                            localMagic--;
                            playerAutoController.UseMagicAtChance(magicUsage.Probability);
                        }
                    }
                }
            }

            if (resetDeckAtEnd)
            {
                playerAutoController.ResetDeck(true);
            }

            if (useMagic)
            {
                if (randomSeed != 0)
                {
                    // A seed drawn from an unseeded System.Random replaces the fixed one, so later
                    // Unity random calls no longer follow the repeatable sequence.
                    System.Random random = new System.Random();
                    UnityEngine.Random.InitState(random.Next());
                }
            }
        }

        private void DoNextHintMove()
        {
            switch (nextHintMove.GetHintType())
            {
                // Magic hints count toward deckResetMaxCount and otherwise play as a card draw;
                // reaching the cap ends the game through Exit without drawing.
                case HintPowerUp.HintType.Magic:
                    ++deckResetTriggeredCount;
                    if (deckResetTriggeredCount >= deckResetMaxCount)
                    {
                        Exit(true);
                        return;
                    }

                    playerAutoController.DrawCard();
                    break;

                case HintPowerUp.HintType.DrawCard:
                    playerAutoController.DrawCard();
                    break;

                case HintPowerUp.HintType.CardMove:
                    var cards = new List<Card>();
                    cards.Add(nextHintMove.GetCard());
                    playerAutoController.MoveCards(cards, nextHintMove.GetSource(), nextHintMove.GetDestination());
                    break;

                case HintPowerUp.HintType.ResetDeck:
                    playerAutoController.ResetDeck();
                    break;

                default:
                    Logger.Error("AIHINT got hint type not implemented");
                    break;
            }
        }

        /// <summary>
        /// Only logs and, if resetDeckAtEnd, force-resets the deck; withStuck is logged but not
        /// passed to the controller.
        /// </summary>
        private void Exit(bool withStuck)
        {
            ++operationCount;
            Log("AIHINT",
                "Exit with stuck",
                withStuck.ToString(),
                (Time.time - timeStarted).ToString() + " seconds ",
                operationCount + " operations",
                playerAutoController.GetCardsSentToFoundation() + " cardsSentToFoundation");

            if (resetDeckAtEnd)
            {
                playerAutoController.ResetDeck(true);
            }
        }

        private MagicUsage GetPlayerMagicUsage(int moveCount, bool ignoreChances = false)
        {
            MagicUsage magicUsage;
            magicUsage = new MagicUsage();

            // Forced use skips the table, so no key is needed for this count.
            if (ignoreChances)
            {
                magicUsage.CanUse = true;
                magicUsage.Probability = 100;
                Log(operationCount + " -> AI Action is UseMagic FORCED!");
            }
            else
            {
                // Example: a table value of 40 for this count with AI level 15 gives 25; anything
                // below zero is raised to 0.
                if (aiLevelMagicChance.ContainsKey(moveCount))
                {
                    if (fixedAiLevel != -1)
                    {
                        magicUsage.Probability = aiLevelMagicChance[moveCount] - fixedAiLevel;
                    }
                    else
                    {
                        magicUsage.Probability = aiLevelMagicChance[moveCount] - playerAutoController.GetPlayer().GetLevel();
                    }

                    magicUsage.Probability = Mathf.Max(0, magicUsage.Probability);
                }
                else
                {
                    throw new UnityException("Magic chance not implemented from " + moveCount + "th move!");
                }

                // Rolls run from 0 to 99, as Random.Range on ints excludes the maximum; a
                // probability of 25 passes on 26 values, and 0 never passes.
                int randomNumber = UnityEngine.Random.Range(0, 100);
                magicUsage.CanUse = (randomNumber <= magicUsage.Probability && magicUsage.Probability != 0);
                if (magicUsage.CanUse)
                {
                    Log(operationCount + " -> AI Action is UseMagic, probability = " + randomNumber + " <= " + magicUsage.Probability);
                }
                else
                {
                    Log(operationCount + " -> AI UseMagic failed, probability = " + randomNumber + " > " + magicUsage.Probability);
                }
            }

            return magicUsage;
        }

        private MagicUsage GetPlayerExtraMagicUsage(int extraMagicMoveCount, bool ignoreChances = false)
        {
            MagicUsage magicUsage;
            magicUsage = new MagicUsage();

            if (ignoreChances)
            {
                magicUsage.CanUse = true;
                magicUsage.Probability = 100;
                Log(operationCount + " -> AI Action is UseSecondMagic FORCED!");
            }
            else
            {
                // Extra roll i reads list entry i − 1; an index outside the list throws rather
                // than defaulting to 0.
                int extraMagicMoveIndex = extraMagicMoveCount - 1;
                if ((extraMagicMoveIndex >= 0) && (extraMagicMoveIndex < extraMagicAiLevelChances.Count))
                {
                    if (fixedAiLevel != -1)
                    {
                        magicUsage.Probability = extraMagicAiLevelChances[extraMagicMoveIndex] - fixedAiLevel;
                    }
                    else
                    {
                        magicUsage.Probability = extraMagicAiLevelChances[extraMagicMoveIndex] - playerAutoController.GetPlayer().GetLevel();
                    }

                    magicUsage.Probability = Mathf.Max(0, magicUsage.Probability);
                }
                else
                {
                    throw new UnityException("Magic chance not implemented for " + extraMagicMoveCount + "th extra magic move!");
                }
                
                int randomNumber = UnityEngine.Random.Range(0, 100);
                magicUsage.CanUse = (randomNumber <= magicUsage.Probability && magicUsage.Probability != 0);
                if (magicUsage.CanUse)
                {
                    Log(operationCount + " -> AI Action is UseExtraMagic " + extraMagicMoveCount + ", probability = " + randomNumber + " <= " + magicUsage.Probability);
                }
                else
                {
                    Log(operationCount + " -> AI UseExtraMagic " + extraMagicMoveCount + " failed, probability = " + randomNumber + " > " + magicUsage.Probability);
                }
            }

            return magicUsage;
        }

        #endregion
    }
}
