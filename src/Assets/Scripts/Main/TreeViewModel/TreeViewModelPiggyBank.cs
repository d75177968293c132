/*
 * Tournament tree view that adds piggy bank visuals. Before each winner avatar moves, its end slot
 * is marked with the winner's model and the previous round. On init it can attach a currency
 * balance holder that is wired to this view. The other overrides pass straight through to the base
 * tree.
 */
using DG.Tweening;
using Jalbelio.Events;
using System.Collections;
using UnityEngine;

namespace AlraVex
{
    public class TreeViewModelPiggyBank : TreeViewModel
    {
        public bool hasBalanceHolder;

        public TreeViewModelPiggyBank()
        {
        }

        protected override void GenerateAvatarCloneAndAnimate(AvatarView avatarToAnimate, AvatarView avatarEnd, float duration, BoardChannel.AtFinish callback, int round)
        {
            var viewEnd = avatarEnd.gameObject.GetComponent<AvatarViewPiggyBank>();
            if (viewEnd != null)
            {
                // The round is shifted down by one before it reaches the piggy bank view, so for
                // round 3 the view receives 2. The marking happens before the base animation
                // starts.
                viewEnd.SetPiggyBank(true, avatarToAnimate.GetModel(), round - 1);
            }
            base.GenerateAvatarCloneAndAnimate(avatarToAnimate, avatarEnd, duration, callback, round);
        }

        protected override IEnumerator MyCustomInit()
        {
            if (hasBalanceHolder)
            {
                // The attach goes through the event bus, and the callback receives the spawned
                // prefab and hooks its holders to this view's game object.
                EventBus.Instance.Publish(new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance", (go) =>
                {
                    BalanceHolder balanceHolder = go.GetComponent<BalanceHolder>();
                    if (balanceHolder != null)
                    {
                        balanceHolder.AddComponentsInHolders(gameObject, null, false, this);
                    }
                    else
                    {
                        // A prefab without the component throws here instead of leaving the
                        // balance unattached.
                        throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
                    }
                }, gameObject));
            }
            // The base init runs whether or not a balance holder was requested.
            return base.MyCustomInit();
        }

        protected override IEnumerator StartTheDo()
        {
            return base.StartTheDo();
        }

        protected override IEnumerator WaitMatchAndAnimateWinner(AvatarView avatarToAnimate, AvatarView avatarEnd, BoardChannel.AtFinish callback, bool isLocalPlayerMatch, int round = 0)
        {
            return base.WaitMatchAndAnimateWinner(avatarToAnimate, avatarEnd, callback, isLocalPlayerMatch, round);
        }

        protected override void AnimateWinnersBetweenRounds(int newRound)
        {
            base.AnimateWinnersBetweenRounds(newRound);
        }

        protected override IEnumerator WaitAndClose()
        {
            return base.WaitAndClose();
        }
    }
}
