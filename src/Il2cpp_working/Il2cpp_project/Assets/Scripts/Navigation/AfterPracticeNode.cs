/*
 * Navigation node that decides whether the after-practice modal may open and which prefab it
 * shows. The constructor subscribes for the tournament manager, the FTUE storage and two game
 * events. BeforeStopGame marks the FTUE reward as already received once FTUE v2 is on and the
 * "main" FTUE is finished. TheGameHasFinished stores the game result. IsValid needs a practice
 * game, no current tournament and a result, and Attach shows the dummy prefab instead of the
 * reward prefab when the reward flag is set.
 */
using Jalbelio.Base;
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using AlraVex;

namespace Jalbelio.Navigation
{
    /// <summary>
    /// After Practice节点
    /// </summary>
    public class AfterPracticeNode : Node
    {
        private TournamentManager tm;  //锦标赛管理器
        private IEndGameResult lastGameResult;  //最后结果
        private FtueMHModule ftueModule;
        private IFtueStorage ftueManager;
        private bool rewardAlreadyReceived;

        /// <summary>
        /// 构造
        /// </summary>
        public AfterPracticeNode()
        {
            ftueModule = MHObject.GetMHModule<FtueMHModule>();
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, 
                ev =>
                {
                    // An instance of another BaseTournamentManager type leaves tm null, which
                    // makes IsValid false.
                    tm = ev.instance as TournamentManager;
                });
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, 
                ev =>
                {
                    ftueManager = ev.instance;
                });
            
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeGameFinished);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
        }

        private void AtBeforeGameFinished(GameChannel.BeforeStopGame e)
        {
            if (ftueModule != null && ftueModule.ftue_v2_enabled.AsBool && ftueManager.HasFinished("main")) 
            {
                // Nothing in this class sets the flag back to false, so once it is set every later
                // Attach uses DummyPrefab.
                rewardAlreadyReceived = true;
            }
        }

        /// <summary>
        /// GameChannel.TheGameHasFinished
        /// game is about to finish
        /// </summary>
        /// <param name="e"></param>
        private void AtGameFinished(GameChannel.TheGameHasFinished e)
        {
            lastGameResult = e.gameResult;
        }

        /// <summary>
        /// 是否可用
        /// 必须实现IsValid
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public override bool IsValid(object args)
        {
           bool result = false; 
           // All four conditions must hold; the last one also updates lastGameResult as a side
           // effect.
           if (tm != null 
                && tm.GetCurrentTournamentModel() == null 
                && tm.GetPracticeGameModel() != null
                && LastGameResultIsValid(args))
           {
               result = true;
           }
           
           return result;
        }

        /// <summary>
        /// 最后一个游戏的结果是否可用
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool LastGameResultIsValid(object args)
        {
            // A result passed in args replaces the one stored from TheGameHasFinished; any other
            // args keep the stored one.
            if (args != null && args is IEndGameResult)
            {
                lastGameResult = args as IEndGameResult;
            }
            
            return (lastGameResult != null);
        }

        /// <summary>
        /// 附加
        /// </summary>
        /// <param name="screen"></param>
        /// <param name="args"></param>
        public override void Attach(MHScreen screen, object args)
        {
            if (!rewardAlreadyReceived)
            {
                AttachModalWithCallback(new FeatureSkinElementSlugs(GetFeatureSlug(), "AfterPracticePrefab", null), screen);
            }
            else
            {
                AttachModalWithCallback(new FeatureSkinElementSlugs(GetFeatureSlug(), "DummyPrefab", null), screen);
            }
        }

        /// <summary>
        /// 分离
        /// </summary>
        /// <param name="screen"></param>
        /// <param name="args"></param>
        public override void Deattach(MHScreen screen, object args)
        {
            // After this, the next IsValid needs a new TheGameHasFinished event or a result passed
            // in args.
            lastGameResult = null;
        }

        /// <summary>
        /// 返回 AfterPracticeGame
        /// </summary>
        /// <returns></returns>
        public override string GetFeatureSlug()
        {
            // Both prefab slugs are resolved under this one feature slug.
            return "AfterPracticeGame";
        }
    }
}
