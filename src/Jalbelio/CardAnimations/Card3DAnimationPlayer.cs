/*
 * Plays a 3D four kings animation. It generates quad meshes, spawns a pooled 3D card for every
 * suit and value, and stacks the cards at the on-screen foundation positions. Cards that the
 * chosen animation object has data for are tweened into place inside a scale container, which is
 * then spun and shrunk before Finished is called. The setup runs in a coroutine that yields a
 * frame between steps. Release undoes the play: it returns cards to the pool, destroys the
 * generated meshes, puts the camera and container back under this object and drops bus listeners.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using AlraVex;
using UnityEngine;
using Jalbelio.ResourceLoading;
using Jalbelio.Events;
using StickyChannel = Jalbelio.Events.StickyChannel;

namespace Jalbelio.CardAnimations
{
    public class Card3DAnimationPlayer : CardAnimationPlayer
    {
        public Card3DAnimationObject[] fourKings3DAnimations;
        public Transform scaleContainer;

        private Dictionary<string, Mesh> meshes;
        private Dictionary<CardSuit, Vector3> foundationPositions;

        private List<Card3D> cards;
        public Camera cameraToUse;
        public Card3DMeshBuilder card3DMeshBuilder;

        /// <summary>
        /// Fixed world positions are used while playing, because the camera and scale container are
        /// unparented first. The camera sits here, looking at the container placed at
        /// finishedObjectPosition with finishedObjectRotation.
        /// </summary>
        private Vector3 global3dCameraPosition = new Vector3 (138f, 194f, -393f);
        /// <summary>
        /// The same uniform scale is applied to each spawned card and to the container.
        /// </summary>
        private Vector3 cardScale = new Vector3 (47, 47, 47);
        private Vector3 finishedObjectPosition = new Vector3 (138f, 138f, 150f);
        private Vector3 finishedObjectRotation = new Vector3 (340, 0, 0);

        private float animationDuration = 1f;

        public Card3DAnimationPlayer ()
        {
        }

        protected static List<int> randomIndexList = new List<int>();

        /// <summary>
        /// The variant count is the number of assigned animation objects. It is 0 when none are
        /// assigned, which lets a caller tell that nothing can be played.
        /// </summary>
        public override int AnimationCount()
        {
            if (fourKings3DAnimations == null)
                return 0;

            return fourKings3DAnimations.Length;
        }

        public override void Play ()
        {
            StartCoroutine (PlayCoroutine ());
        }

        public override void Play (int index)
        {
            StartCoroutine (PlayCoroutine (index));
        }

        /// <summary>
        /// An index of -1 picks a random variant. An index outside the array ends the play through
        /// Finished before the camera or container is moved.
        /// </summary>
        IEnumerator PlayCoroutine (int index = -1)
        {
            yield return true;

            // A fresh tween list for each play; AnimateCard fills it and Release clears it.
            animationTweens = new List<Tween> ();

            if (index == -1)
                index = Random.Range (0, fourKings3DAnimations.Length);

            if (fourKings3DAnimations == null || fourKings3DAnimations.Length == 0) {
                Finished ();
                yield break;
            }

            if (index < -1 || index >= fourKings3DAnimations.Length) {
                Finished ();
                yield break;
            }

            cameraToUse.transform.SetParent (null);
            cameraToUse.transform.position = global3dCameraPosition;
            cameraToUse.enabled = true;

            scaleContainer.SetParent (null);
            scaleContainer.position = finishedObjectPosition;
            scaleContainer.localScale = cardScale;
            scaleContainer.localEulerAngles = finishedObjectRotation;

            // Meshes must exist before GenerateCards, which looks them up by name.
            GenerateMeshes ();

            yield return true;

            GenerateCards ();

            yield return true;

            float delay = 0;

            // Only cards with data for this variant move, and only they add to the stagger. With 4
            // such cards, the delays are 0, 0.1, 0.2 and 0.3, and the loop leaves delay at 0.4.
            for (int i = 0; i < cards.Count; ++i) {
                var cardData = fourKings3DAnimations [index].GetCardData (cards [i].suit, cards [i].value);
                if (cardData != null) {
                    AnimateCard (cards [i], cardData, animationDuration, delay);
                    delay += 0.1f;
                }
            }

            // Continuing that example: 0.4 + 1 + 0.5 = 1.9 s. The last card's tween runs from 0.3
            // to 1.3 s, so the spin starts 0.6 s after it ends.
            delay += animationDuration + 0.5f;

            FinalAnimation (delay);

            yield break;
        }

        /// <summary>
        /// Mesh references are cleared before the cards go back to the pool, because ReleaseMeshes
        /// destroys those meshes and reused cards would otherwise point at them.
        /// </summary>
        protected override void Release ()
        {
            if (cards != null) {
                for (int i = 0; i < cards.Count; ++i) {
                    cards [i].back.GetComponent<MeshFilter> ().mesh = null;
                    cards [i].front.GetComponent<MeshFilter> ().mesh = null;
                    cards [i].name = "Card3D Recycled";

                    PoolManager.ReleaseObject (cards [i].gameObject);
                }

                cards.Clear ();
                cards = null;
            }

            ReleaseMeshes ();

            cameraToUse.transform.SetParent (transform);
            cameraToUse.enabled = false;
            scaleContainer.SetParent (transform);

            // Removes the Game provider listener that GetFoundationPositions adds.
            EventBus.Instance.RemoveAllListeners (this);

            animationTweens.Clear ();
        }

        /// <summary>
        /// These meshes were built at runtime by the mesh builder, so they are destroyed here
        /// rather than left to asset unloading.
        /// </summary>
        void ReleaseMeshes ()
        {
            if (meshes != null && meshes.Count != 0) {
                foreach (var pair in meshes) {
                    Destroy (pair.Value);
                }
                meshes.Clear ();
                meshes = null;
            }
        }

        #region EVENT_HANDLERS

        public override void Stop ()
        {
            throw new UnityException ("Card2DAnimationPlayer Stop Not implemented!");
        }

        #endregion
        #region HELPERS

        void FinishDelayed ()
        {
            StartCoroutine (FinishDelayedRoutine ());
        }

        IEnumerator FinishDelayedRoutine ()
        {
            yield return new WaitForSeconds (0.5f);
            Finished ();
        }

        /// <summary>
        /// A new dictionary is built on every play, one mesh per builder entry, keyed by the
        /// entry's name.
        /// </summary>
        void GenerateMeshes ()
        {
            meshes = new Dictionary<string, Mesh> ();
            meshes.Clear ();

            foreach (var pair in card3DMeshBuilder.meshData) {
                meshes.Add (pair.Key, 
                    card3DMeshBuilder.GenerateQuadMesh (pair.Key, new Vector2 (pair.Value.x, pair.Value.y), pair.Value.z, pair.Value.w));
            }

        }

        /// <summary>
        /// Throws KeyNotFoundException if the builder's name for this card has no generated mesh.
        /// </summary>
        Mesh GetMeshForCard (CardSuit suit, CardValue value)
        {
            return meshes [card3DMeshBuilder.GetMeshNameForCard (suit, value)];
        }

        #endregion

        #region TABLEAU_POSITION

        /// <summary>
        /// boardView is set from the provider only if the bus runs the handler before the null
        /// check below. Otherwise it is found through the scene object named SolitaireBoardUser.
        /// </summary>
        void GetFoundationPositions ()
        {
            SolitaireBoardViewModel boardView = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Game>> (this, delegate(StickyChannel.ProviderRequestAsync<Game> ev) {
                boardView = ev.instance.userSolitaireBoardViewModel;
            });

            if (boardView == null) {
                boardView = GameObject.Find ("SolitaireBoardUser").GetComponent<SolitaireBoardViewModel> ();
                if (boardView == null) {
                    Logger.Info ("SolitaireBoardViewModel is null!");
                    return;
                }
            }

            Dictionary<CardSuit, CardPileViewModel> foundationViews = boardView.pileFoundationsView;

            if (foundationViews == null)
                return;

            foundationPositions = new Dictionary<CardSuit, Vector3> ();
            // Records each foundation's world origin, then hides its 2D card views, so the 3D
            // cards visually replace them.
            foreach (KeyValuePair<CardSuit, CardPileViewModel> pair in foundationViews) {
                RectTransform rt = pair.Value.GetComponent<RectTransform> ();
                Vector3 pos = rt.TransformPoint (Vector3.zero);
                foundationPositions.Add (pair.Key, pos);

                foreach (var cardViewModel in pair.Value.GetAllCardViews ()) {
                    cardViewModel.gameObject.SetActive (false);
                }
            }

        }

        #endregion

        #region 3D_CARDS

        /// <summary>
        /// Does nothing if cards already exist, so it runs once per play until Release clears the
        /// list.
        /// </summary>
        void GenerateCards ()
        {
            if (cards != null && cards.Count != 0)
                return;

            GetFoundationPositions ();

            cards = new List<Card3D> ();
            GameObject cardGO;
            Card3D card3D;
            var suitEnumSize = System.Enum.GetValues (typeof(CardSuit));
            var valueEnumSize = System.Enum.GetValues (typeof(CardValue));
            for (int suit = 0; suit < suitEnumSize.Length; ++suit) {
                // Values run from KING down to 0, and the z offset is (number of CardValue members
                // - value) * 0.7. Higher values therefore sit nearer the front, each step 0.7
                // apart, and the king gets the smallest offset.
                for (int value = (int)CardValue.KING; value >= 0; --value) {
                    
                    cardGO = PoolManager.SpawnObject (
                        ResourceLoader.LoadPrefab ("4kingsAnimation", "3DCard"));

                    card3D = cardGO.GetComponent<Card3D> ();
                    card3D.suit = (CardSuit)suit;
                    card3D.value = (CardValue)value;

                    cardGO.transform.SetParent (null);
                    cardGO.transform.localScale = cardScale;
                    // foundationPositions must hold every suit, or the lookup throws.
                    cardGO.transform.position = foundationPositions [card3D.suit] + new Vector3 (0, 0, (valueEnumSize.Length - value) * 0.7f);

                    card3D.back.GetComponent<MeshFilter> ().mesh = meshes ["backcover"];
                    card3D.front.GetComponent<MeshFilter> ().mesh = GetMeshForCard ((CardSuit)suit, (CardValue)value);
                    // The builder's meshData must provide "backcover", a mesh for every card, and
                    // one for each value's text in CardDebug.CardValueText.
                    card3D.ApplyNumberMesh (meshes [CardDebug.CardValueText [(CardValue)value]]);
                    card3D.numberValue.transform.localScale = card3DMeshBuilder.cardNumberRelativeSize;

                    cardGO.name = card3D.value.ToString () + " " + card3D.suit.ToString ();
                    cards.Add (card3D);

                }
            }

        }

        /// <summary>
        /// Reparenting keeps the world position, so each tween starts from the card's foundation
        /// stack and ends at the container-local pose in cardData.
        /// </summary>
        void AnimateCard (Card3D card, CardData cardData, float duration, float delay)
        {
            if (card == null || cardData == null)
                return;

            card.transform.SetParent (scaleContainer, true);
            animationTweens.Add (card.transform.DOLocalMove (cardData.GetPosition (), duration).SetDelay (delay));
            animationTweens.Add (card.transform.DOLocalRotate (cardData.GetRotation (), duration).SetDelay (delay));
            animationTweens.Add (card.transform.DOScale (cardData.GetScale (), duration).SetDelay (delay));
        }

        /// <summary>
        /// Waits for delay, then spins the container 360 degrees about local Y over 3 s and shrinks
        /// it to zero in 0.3 s before calling Finished. The whole run takes delay + 3.3 s.
        /// </summary>
        void FinalAnimation (float delay)
        {
            Sequence seq = DOTween.Sequence ();
            seq.AppendInterval (delay);
            seq.Append (scaleContainer.DORotate (new Vector3 (0, 360f, 0), 3f, RotateMode.LocalAxisAdd).SetRelative ());
            seq.Append (scaleContainer.DOScale (Vector3.zero, 0.3f).SetEase (Ease.InQuad));
            seq.AppendCallback (Finished);
            seq.Play ();
        }
        #endregion
    }
}
