using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;


namespace Jalbelio.Tower {
[DisallowMultipleComponent]
public class TowerBackgroundVM : MHMonoBehaviour {

	public Transform[] slotPositions; // length is number of background pieces we use in this level

	protected List<TowerBackgroundPieceVM> pieces;
	public int debugFakeRound;
	protected int currentRound;
	protected int scrollsDownNeeded;

	void Start () {
		base.Start();

		if (Debug.isDebugBuild && debugFakeRound > 0) {
			this.currentRound = debugFakeRound;
			Invoke("Init", 2);
			InvokeRepeating("StartLevelUpAnimation", 20, 4);

		} else {
			// The round comes from the tournament manager provider, and Init waits for it.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, delegate (StickyChannel.ProviderRequestAsync<BaseTournamentManager> e) {

				this.currentRound = ((TowerTournamentManager) e.instance).modelAsTower.GetRoundNumber();
				this.Init();
			});
		}

		this.AddListeners();
	}

	protected void AddListeners() {
		EventBus.Instance.AddListener<TowerChannel.StartElevatorUp>(this, delegate (TowerChannel.StartElevatorUp ev) {
			this.StartLevelUpAnimation();
		});
	}

	protected void RemoveListeners() {
		EventBus.Instance.RemoveAllListeners(this);
	}

	void OnDestroy() {
		this.RemoveListeners();

		if (this.pieces != null) {
			this.pieces.Clear();
		}
		this.pieces = null;
		this.slotPositions = null;
	}

	// tournament sticky data should exist when getting here
	// the first init sets new pieces, by reusing the previous ones, so when a player loses a round he won't have all pieces
	// set back to floor 1, even if the ones that will appear will appear at the bottom of the screen,
	// floors higher than the ones added at first init were already built before from an other tournament
	public void Init() {
		try {
			// A repeated Init keeps the pieces already built.
			if (this.pieces != null && this.pieces.Count > 0) {
				return;
			}


			// create one background piece per slot position
			this.pieces = new List<TowerBackgroundPieceVM>(this.slotPositions.Length);
			for (int i = 0; i < this.slotPositions.Length; i++) { 
				EventBus.Instance.Publish(new SlotChannel.AttachPrefab("TowerCommonSkin", "BackgroundPiece", "back_piece", 
					new SlotChannel.CustomModalSetup(delegate(GameObject instance) {
						TowerBackgroundPieceVM piece = instance.GetComponent<TowerBackgroundPieceVM>();
						if (piece == null) {
							Debug.LogError("BackgroundPiece prefab does not have TowerBackgroundPieceVM !");
						} else {
							this.pieces.Add(piece);
						}
						GameObjectHelper.ResetLocalPositionScaleRotation(instance, true);
					}), 
					slotPositions[i].gameObject, false));
			}

			if (this.pieces.Count == 0) {
				Debug.LogError("No pieces were generated, abort");
				return;
			}

			int piecesFloorsHeight = this.pieces[0].floorsHeight; // arbitrary choose pieces[0]

			// Example: height 3, round 5 gives scrollsDownNeeded 1. The pieces are built from
			// floors 4, 7, 10 and then scrolled up once instantly.
			this.scrollsDownNeeded = (this.currentRound - 1) % piecesFloorsHeight; // ex : if currentRound is 3 then round 1 and 2 should have been played OR skipped, so we scroll down twice
			// then for a round 3 the position 0 should display round 1, position 1 round 2, position2 round 3 -> that's why the -1

			for (int i = 0; i < this.pieces.Count; i++) {
				this.pieces[i].Init();
				this.pieces[i].Build(this.currentRound + (i * piecesFloorsHeight) - scrollsDownNeeded);
			}

			for (int i = 0; i < this.scrollsDownNeeded; i++) { 
				// Instant scrolls leave currentRound unchanged and never recycle.
				this.StartLevelUpAnimation(true);
			}

		} catch (Exception e) {
			Debug.LogException(e);
		}
	}

	public void StartLevelUpAnimation() {
		this.StartLevelUpAnimation(false);
	}

	public void StartLevelUpAnimation(bool instant, TowerBackgroundPieceVM onlyPiece = null) {
		try {
		
		if (!instant) {
			this.currentRound++;
		}

		Sequence seq = DOTween.Sequence();

		// onlyPiece, when given, limits the move to that piece.
		foreach (var piece in this.pieces) {
			if (onlyPiece != null && onlyPiece != piece) {
				continue;
			}
			DOTweenAnimation[] tweenAnims = piece.gameObject.GetComponentsInChildren<DOTweenAnimation>();
			foreach (var tweenAnim in tweenAnims) {
				// The existing tween is killed before a new one is made, so one piece never runs
				// two moves. Instant moves are completed at once; the others start together at
				// time 0.
				if (tweenAnim.id == "MOVE_FLOOR_ELEVATOR" && tweenAnim.isActiveAndEnabled) {
					if (tweenAnim.tween != null) {
						tweenAnim.tween.Kill();
					}
					tweenAnim.CreateTween();
					if (instant) {
						tweenAnim.tween.Complete();
					} else {
						seq.Insert(0f, tweenAnim.tween);
					}
				}
			}
		}
		// Runs after every move has finished. Recycling and ElevatorUpFinished happen only for
		// animated steps.
		seq.AppendCallback(delegate() {
			if (!instant) {
				this.RecycleBottomToTop();
				EventBus.Instance.Publish(new TowerChannel.ElevatorUpFinished());
			}
		});

		seq.SetAutoKill(true);
		seq.Play();

		} catch (Exception e) {
			Debug.LogException(e);
		}	
	}

	public void RecycleBottomToTop() {
		try {
			var bottomPiece = this.pieces[0];
			// Only the first piece is checked, so at most one piece is recycled per step.
			if (!bottomPiece.CanBeRecycled(this.currentRound)) {
				this.Log("Bottom background did not reached it's end : " + bottomPiece.name + " Round" + this.currentRound); 
				return;
			}
			this.pieces.RemoveAt(0);
			this.pieces.Add(bottomPiece);
			// The recycled piece is rebuilt one piece-height above the current round and placed at
			// the last slot.
			bottomPiece.Build(this.currentRound + bottomPiece.floorsHeight);
			// We might need to replace bottomPiece to non first position from the array bc there is priority on back level
			bottomPiece.transform.position = this.slotPositions[this.slotPositions.Length - 1].transform.position;

		} catch (Exception e) {
			Debug.LogException(e);
		}	
	}
}

} // end of Jalbelio.Tower
