/*
 * Plays one four kings animation each time the modal is shown, then closes the modal when that
 * animation reports it is done. On show, it gathers every CardAnimationPlayer among its children
 * and builds a shuffled list of (player index, variant) pairs. It takes the front pair and plays
 * it, or finishes the modal at once if nothing fits. The pair list is static, so it is shared by
 * all instances and survives between showings: each showing uses up one entry, and the list is
 * rebuilt only when it is empty or holds a player index the current children lack. AtModalAttach
 * must run before AtModalShow, because every exit path calls Finish on the stored view.
 */
using Jalbelio.CardAnimations;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Modals;
using Jalbelio.Base;
using System.Collections.Generic;
using UnityEngine;

public class FourKingsAnimationModal : MHMonoBehaviour, IModalEventListener
{
    private const float ANIMATION_SPEED_NORMAL = 1f;
    private const float ANIMATION_SPEED_FAST = 2f;

    private ModalViewModel myModalView;
    private CardAnimationPlayer[] animationPlayers;
    private CardAnimationPlayer currentAnimationPlayer;
    private bool animationIsSetToFast = false;

    /// <summary>
    /// x is the index into animationPlayers and y is the variant passed to Play(int). Variants come
    /// out without repeats until the list is used up.
    /// </summary>
    private static List<Vector2> randomIndexList;

    private Shuffler<Vector2> shuffler;

    #region ATMODAL

    public void AtModalAttach (AtModalAttach e)
    {
        myModalView = e.modalViewModel;

        myModalView.HideCloseButton ();
    }

    public void AtModalShow (AtModalShow e)
    {
        Init ();
        PlayAnimation ();
    }

    /// <summary>
    /// The speed-up happens at most once per animation; AnimationFinished resets the flag, so the
    /// next showing starts at normal speed.
    /// </summary>
    public void AtModalClickOverlay (AtModalClickOverlay e)
    {
        if (currentAnimationPlayer != null && animationIsSetToFast == false) {
            currentAnimationPlayer.SetTweensTimeScale (ANIMATION_SPEED_FAST);
            animationIsSetToFast = true;
        }
    }

    public void AtModalClickClose (AtModalTouchClose e)
    {
    }

    public void AtModalHide (AtModalHide e)
    {
    }

    public void AtModalDetach (AtModalDetach e)
    {
    }

    public void AtModalEnter (AtModalEnter e)
    {
    }

    public void AtModalExit (AtModalExit e)
    {
    }

    public void AtModalInAnimationFinished (AtModalInAnimationFinished e)
    {
    }

    public void AtModalOutAnimationFinished (AtModalOutAnimationFinished e)
    {
    }

    #endregion

    void Init ()
    {
        animationPlayers = GetComponentsInChildren<CardAnimationPlayer> ();
        int numAnimations = 0;
        for (int i = 0; i < animationPlayers.Length; ++i) {
            numAnimations += animationPlayers [i].AnimationCount ();
        }

        // Counts variants across all players, so the modal closes only when no player has any
        // animation assigned.
        if (numAnimations == 0) {
            Log ("4KingsAnimation", "Trying to play 4kings animation but no animations assigned to player!");
            myModalView.Finish ();
            return;
        }
        InitRandomIndices ();
    }

    void PlayAnimation ()
    {
        if (animationPlayers == null || animationPlayers.Length == 0 || randomIndexList == null) {
            myModalView.Finish ();
            return;
        }
        var rndIndx = GetRandomIndex ();
        Log ("4KingsAnimation", "Animation : first random index " + rndIndx);
        // A list left over from an earlier showing may point past the current players. For
        // example, an entry with x = 2 is stale when only two players exist, so the list is
        // dropped and rebuilt.
        if ((int)rndIndx.x >= animationPlayers.Length) {
            randomIndexList = null;
            InitRandomIndices ();
            rndIndx = GetRandomIndex ();
            Log ("4KingsAnimation", "Animation : second random index " + rndIndx);
        }

        // After a rebuild, this still fails only if the list stayed empty and GetRandomIndex fell
        // back to (0,0) with no players.
        if ((int)rndIndx.x >= animationPlayers.Length) {
            myModalView.Finish ();
            return;
        }

        var animationPlayer = animationPlayers [(int)rndIndx.x];
        if (animationPlayer == null) {
            myModalView.Finish ();
            return;
        }

        animationPlayer.OnAnimationFinished += AnimationFinished;
        animationPlayer.Play ((int)rndIndx.y);
        currentAnimationPlayer = animationPlayer;

    }

    void AnimationFinished ()
    {
        Log ("4KingsAnimation", "Animation finished!");
        animationIsSetToFast = false;
        myModalView.Finish ();
    }

    /// <summary>
    /// Adds one pair per variant of each player. A player with forcedAnimationId other than -1
    /// still adds as many entries as it has variants, but all with the forced id. For example, 3
    /// variants and forced id 2 give (i,2) three times. That keeps the player's share of the draw
    /// while always playing variant 2. The early return leaves a partly used list as it is, so
    /// entries are refilled only once all are drawn.
    /// </summary>
    protected void InitRandomIndices ()
    {
        if (animationPlayers == null || animationPlayers.Length == 0)
            return;

        if (randomIndexList == null)
            randomIndexList = new List<Vector2> ();

        if (randomIndexList.Count != 0) {
            return;
        }

        randomIndexList.Clear ();
        for (int i = 0; i < animationPlayers.Length; ++i) {
            var numVariants = animationPlayers [i].AnimationCount ();
            for (int j = 0; j < numVariants; ++j) {
                if (animationPlayers [i].forcedAnimationId != -1) {
                    randomIndexList.Add (new Vector2 (i, animationPlayers [i].forcedAnimationId));
                } else {
                    randomIndexList.Add (new Vector2 (i, j));
                }
            }
        }

        if (shuffler == null) {
            shuffler = new Shuffler<Vector2> ();
        }

        // The shuffle seed is drawn from 0 to 999, so at most a thousand different orders come out
        // for a given list.
        shuffler.ShuffleList (randomIndexList, Random.Range (0, 1000));
    }

    /// <summary>
    /// Pops the front entry, refilling the list first when it is empty. If the list is still empty,
    /// it returns (0,0), which the callers then check against the player count.
    /// </summary>
    protected Vector2 GetRandomIndex ()
    {
        var result = new Vector2 (0, 0);
        if (randomIndexList.Count == 0) {
            InitRandomIndices ();
        }

        if (randomIndexList.Count != 0) {
            result = randomIndexList [0];
            randomIndexList.RemoveAt (0);
        }

        return result;
    }
}
