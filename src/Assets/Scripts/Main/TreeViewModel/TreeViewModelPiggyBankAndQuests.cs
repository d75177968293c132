/*
 * Extends the piggy bank tournament tree with a quests panel. On init it subscribes for the quest
 * manager and, if quests changed and this is not the last round, attaches the quests prefab. While
 * a quest progress update is still running, the reveal of an opponent's win in the local player's
 * match is held back. The pending arguments are stored in fields and replayed when the
 * update-finished event arrives. Quest in and out animations run alongside the base start and
 * close, and Finish drops every listener and releases the quest view model, either after the out
 * animation or on destroy.
 */
using DG.Tweening;
using Jalbelio;
using Jalbelio.Events;
using Jalbelio.QuestsV2;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace AlraVex
{
    public class TreeViewModelPiggyBankAndQuests : TreeViewModelPiggyBank
    {
        public GameObject questsHolder;
        private QuestsV2ViewModel questViewModel;
        private float minProgressDelay = 1F;
        private float maxProgressDelay = 10F;
        private QuestManager questManager;
        private bool isUpdateQuestRequestRunning = false;
        private float delayBeforeLastRound = 1F;

        /// <summary>
        /// Seconds an opponent reveal pauses while a quest update runs; the reveal itself waits for
        /// the finished event.
        /// </summary>
        private float delayForUpdateRequestRunning = 3F;
        private bool delayForUpdateRunning = false;

        /// <summary>
        /// Arguments saved from a deferred WaitMatchAndAnimateWinner call, replayed by
        /// AtFinishedUpdateProgressForQuests.
        /// </summary>
        private AvatarView avatarToAnimate;
        private AvatarView avatarEnd;
        private BoardChannel.AtFinish callback;
        private int round;

        public TreeViewModelPiggyBankAndQuests()
        {

        }

        protected override IEnumerator MyCustomInit()
        {
            EventBus.Instance.AddListener<TournamentTreeChannel.LocalPlayerAvatarAnimationFinished>(this, AtLocalPlayerAvatarAnimationFinished);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<QuestManager>>(this, (ev) =>
            {
                questManager = ev.instance;
                isUpdateQuestRequestRunning = questManager.IsUpdateRequestRunning();
                if (isUpdateQuestRequestRunning)
                {
                    // Subscribes to the finished event only when an update is in progress.
                    EventBus.Instance.AddListener<QuestChannel.FinishedUpdateProgressForQuests>(this, AtFinishedUpdateProgressForQuests);
                }
            });

            // With dummy data the last round is the one after maxRounds, so with maxRounds 3,
            // round 4 counts as last.
            bool isLastRound = useDummyData ? GetCurrentRound() == maxRounds + 1 : tournament.IsFinishedWithFinalePlayed();
            // questManager stays null until the listener above has fired, and then quests count as
            // unchanged and no panel is attached.
            bool isQuestsChanged = questManager != null && questManager.DidQuestsChanged();
            if (isQuestsChanged && !isLastRound)
            {
                EventBus.Instance.Publish(new SlotChannel.AttachPrefab("QuestsV2", "MainPrefab", "slot_quests_v2_prefab", (go) =>
                {
                    GameObjectHelper.ResetLocalPositionScaleRotation(go, true);
                    questViewModel = go.GetComponentInChildren<QuestsV2ViewModel>();

                    questViewModel.Init(false, false);
                }, gameObject));
            }
            return base.MyCustomInit();
        }

        private void AtFinishedUpdateProgressForQuests(QuestChannel.FinishedUpdateProgressForQuests ev)
        {
            // Finish events that arrive when no update was being tracked are ignored, and the
            // animation replays only if a reveal was deferred.
            if (isUpdateQuestRequestRunning)
            {
                isUpdateQuestRequestRunning = false;
                if (delayForUpdateRunning)
                {
                    delayForUpdateRunning = false;
                    GenerateAvatarCloneAndAnimate(avatarToAnimate, avatarEnd, (float)animationTimings["winner_duration"], callback, round);
                }
            }
        }

        private void AtLocalPlayerAvatarAnimationFinished(TournamentTreeChannel.LocalPlayerAvatarAnimationFinished e)
        {
        }

        protected override void GenerateAvatarCloneAndAnimate(AvatarView avatarToAnimate, AvatarView avatarEnd, float duration, BoardChannel.AtFinish callback, int round)
        {
            base.GenerateAvatarCloneAndAnimate(avatarToAnimate, avatarEnd, duration, callback, round);
        }

        protected override IEnumerator StartTheDo()
        {
            AnimationHelper.StartAllAnimationsInChildren(questsHolder, "QUESTS_IN_ANIMATION");
            EventBus.Instance.Publish(new QuestChannel.QuestModalOpened(this));

            return base.StartTheDo();
        }

        protected override IEnumerator WaitMatchAndAnimateWinner(AvatarView avatarToAnimate, AvatarView avatarEnd, BoardChannel.AtFinish callback, bool isLocalPlayerMatch, int round = 0)
        {
            // Yields once first, so the winner animation never starts in the same frame as the
            // coroutine.
            yield return null;
            bool deferred = false;
            // The delays apply only when the winner is not the local player; a local player's win
            // animates without waiting.
            if (!avatarToAnimate.GetModel().isLocalPlayer)
            {
                if (isLocalPlayerMatch && isUpdateQuestRequestRunning)
                {
                    deferred = true;
                    delayForUpdateRunning = true;
                    this.avatarToAnimate = avatarToAnimate;
                    this.avatarEnd = avatarEnd;
                    this.callback = callback;
                    this.round = round;

                    // This wait is only a pause; because deferred is set, the animation is left to
                    // the finished-update handler.
                    yield return StartCoroutine(Delay(delayForUpdateRequestRunning));
                }
                else if (round == maxRounds) // final match
                {
                    yield return StartCoroutine(Delay(delayBeforeLastRound));
                }
                else
                {
                    // Other opponent wins are revealed after a random pause of 1 to 10 seconds,
                    // and Mathf.Max keeps the delay from going negative.
                    yield return StartCoroutine(Delay(Mathf.Max(0F, Random.Range(minProgressDelay, maxProgressDelay))));
                }
                if (isLocalPlayerMatch)
                {
                    BreadcrumbsTimeTracker.Instance.Track(GetTreeRoundAction(), "Opponent decided");
                }
            }

            if (!deferred)
            {
                GenerateAvatarCloneAndAnimate(avatarToAnimate, avatarEnd, (float)animationTimings["winner_duration"], callback, round);
            }
            yield return null;
        }

        protected override void AnimateWinnersBetweenRounds(int newRound)
        {
            base.AnimateWinnersBetweenRounds(newRound);
        }

        protected override IEnumerator WaitAndClose()
        {
            float delay = 0.5F;
            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(delay);
            // The quests panel slides out half a second after close starts, while the base close
            // runs right away.
            sequence.AppendCallback(delegate ()
            {
                AnimationHelper.StartAllAnimationsInChildren(questsHolder, "QUESTS_OUT_ANIMATION");
                EventBus.Instance.Publish(new QuestChannel.QuestModalClosed(this));
            });
            sequence.Play();

            return base.WaitAndClose();
        }

        public void AtFinishedQuestsInAnimation()
        {
            if (questViewModel != null)
            {
                questViewModel.InAnimationFinished();
            }
        }

        public void AtFinishedQuestsOutAnimation()
        {
            // The end of the out animation is where listeners and the quest view are torn down.
            Finish();
        }

        void OnDestroy()
        {
            // Also tears down here, so listeners do not outlive the object if it is destroyed
            // before the out animation ends.
            Finish();
        }

        private void Finish()
        {
            isUpdateQuestRequestRunning = false;
            delayForUpdateRunning = false;

            // Removes every bus listener registered with this object, including the ones added
            // during init.
            EventBus.Instance.RemoveAllListeners(this);

            if (questViewModel != null)
            {
                questViewModel.Release();
                questViewModel = null;
            }
        }
    }
}
