/*
 * Drives a tournament bracket screen: it builds avatar slots for three rounds from a prefab
 * hierarchy, fills them with players from the current tournament (or a fixed dummy bracket in
 * debug builds), and animates winners moving forward. Init is the entry coroutine. It resolves the
 * tournament, positions the tree and adds a ribbon. PopulateMatchTree then builds
 * playerMatchesTreeByRound, and StartTheDo branches on the current round. Completion callbacks
 * start WaitAndClose, which waits a per-round delay and notifies a TreeModal. OnDestroy nulls the
 * shared references, so animation callbacks that arrive late can detect this and bail out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

using Jalbelio.Events;
using Jalbelio.Base;


namespace AlraVex
{
	/// <summary>
	/// Expects a TreeBracketManager on the same GameObject and a "TourneyTree" child with a
	/// TweenPositionAnimator, an "Animations" child and RoundN/Winner sub-hierarchies whose paths
	/// are looked up by string throughout.
	/// </summary>
	[DisallowMultipleComponent]
	public class TreeViewModel : MHMonoBehaviour
	{
		/// <summary>
		/// Init forces this off outside debug builds, so the dummy bracket from GetRoundMatches can
		/// only appear in development.
		/// </summary>
		public bool useDummyData = false;
		/// <summary>
		/// Round used in place of the tournament's round when dummy data is on; 4 is treated as
		/// "final played" by every isAfterRound3 check.
		/// </summary>
		public int dummyRound = 2;

		[Space]
		public AvatarView avatarPrefab;
		public bool complicatedAvatarAnimation = false;

		private GameObject winnerGO;

		/// <summary>
		/// Every delay and tween duration in seconds. The min/max pairs feed Random.Range and the
		/// result is clamped with Math.Max(0, ...). For example, min_loading -1 to max_loading 5
		/// makes about one draw in six produce no delay. The wait_before_roundN keys are looked up
		/// by round number in WaitAndClose.
		/// </summary>
		public Dictionary<string, float> animationTimings = new Dictionary<string, float>()
		{
			{"min_loading", -1f},
			{"max_loading", 5f},
			{"min_progress", -2f},
			{"max_progress", 12f},
			{"winner_duration", 2.5f},
			{"wait_before_round1", 1f},
			{"wait_before_round2", 1.5f},
			{"wait_before_round3", 1.5f},
			{"wait_before_round4", 0.5f},
			{"fade_out_tree", 2f},
			{"move_cup_center", 0.4f}
		};

		/// <summary>
		/// Keyed 1..maxRounds; each list holds the match nodes of that round in bracket order, and
		/// each node links to the two nodes in the previous round that feed it.
		/// </summary>
		protected Dictionary<int, List<PlayerMatchInTree>> playerMatchesTreeByRound;

		private GameObject animationsChild;

		/// <summary>
		/// With 3 rounds the bracket has 4, 2 and 1 matches (8 players). Slot paths like
		/// "round4_player0" and Round1–Round3 are hard-coded elsewhere, so the prefab must match
		/// this count.
		/// </summary>
		protected int maxRounds = 3;


		protected TournamentModel tournament;

		private AvatarView winnerAvatar;

		/// <summary>
		/// Nulled in OnDestroy; the clone animation callback checks it to detect a destroyed tree.
		/// </summary>
		private TreeBracketManager bracketManager;
		private TweenPositionAnimator treePositionAnimator;

		public bool isWithTransition;

		public bool shouldScroll = true;

		/**********************************
		 **  OVERRIDES
		 **********************************/

		public IEnumerator Init ()
		{
			if (!Debug.isDebugBuild) useDummyData = false;

			if (!useDummyData)
			{
				// tournament is only assigned inside this callback, so the provider must deliver
				// during AddListener; otherwise the null check below throws and Init stops.
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (ev) => {
					tournament = (TournamentModel)ev.instance.GetCurrentTournamentModel();
				});
				if (tournament == null) throw new UnityException("TVM cannot get current tournament");
			}

			bracketManager = gameObject.GetComponent<TreeBracketManager>();
			// Clone avatars are parented under this child's "slot" transform while they fly
			// between rounds.
			animationsChild = transform.Find("TourneyTree/Animations").gameObject;
			treePositionAnimator = gameObject.transform.Find("TourneyTree").gameObject.GetComponent<TweenPositionAnimator>();

			if (shouldScroll)
			{
				// Scroll horizontal the bracket.
				VerticalScrollAuto();
			}

			if (isWithTransition)
			{
				// After the final is played in transition mode, no ribbon is shown and the cup is
				// hidden; FadeOutTreeAndClose also skips moving the cup in that mode.
				bool isAfterRound3 = useDummyData ? GetCurrentRound() == 4 : tournament.IsFinishedWithFinalePlayed();
				if (!isAfterRound3)
				{
					GenerateRibbon();
				}
				else
				{
					HideCup();
				}
			}
			else
			{
				GenerateRibbon();
			}

			// Must complete before StartTheDo, which indexes playerMatchesTreeByRound and expects
			// every avatar view to exist.
			yield return StartCoroutine(PopulateMatchTree());

			winnerGO = gameObject.transform.Find("TourneyTree/Winner").gameObject;

			yield return null;

			yield return StartCoroutine(MyCustomInit());

			yield return StartCoroutine(StartTheDo());
		}

		protected virtual IEnumerator MyCustomInit()
		{
			yield return null;
		}

		protected string GetTreeRoundAction()
		{
			// Before the tournament ends the tracked label names the round just played. For
			// example, current round 2 gives "Tree 1", while a finished tournament with round 4
			// gives "Tree 4".
			int roundNumber = HasFinishedTournament() ? GetCurrentRound() : GetCurrentRound() - 1;
			string treeRound = string.Format("Tree {0}", roundNumber);
			return treeRound;
		}

		protected IEnumerator PopulateMatchTree()
		{
			string treeRound = GetTreeRoundAction();
			BreadcrumbsTimeTracker.Instance.Track(treeRound, "Open");

			playerMatchesTreeByRound = new Dictionary<int, List<PlayerMatchInTree>>();
			for (int round = 1; round <= maxRounds; round++)
			{
				// 2^(maxRounds - round) matches per round: round 1 → 4, round 2 → 2, round 3 → 1;
				// Max keeps at least one match.
				int matchesInRound = Mathf.Max(1, (int)Mathf.Pow(2, maxRounds - round));

				playerMatchesTreeByRound[round] = new List<PlayerMatchInTree>();

				int playerIndexInRound = 0;
				for (int matchIndex = 0; matchIndex < matchesInRound; matchIndex++)
				{
					PlayerMatchInTree matchInTree = new PlayerMatchInTree();
					playerMatchesTreeByRound[round].Add(matchInTree);

					// Runs exactly twice per match. The even index fills the first side and the
					// odd one the second, while playerIndexInRound counts slots across the whole
					// round.
					for (int playerIndexInMatch = matchIndex * 2; playerIndexInMatch < matchIndex * 2 + 2; playerIndexInMatch++)
					{
						// For example, round 2, third slot →
						// "TourneyTree/Round2/round2_player2/round2_player2_tree_slot".
						string objectName = "TourneyTree/Round" + round + "/round" + round + "_player" + playerIndexInRound + "/round" + round + "_player" + playerIndexInRound + "_tree_slot";
						Transform avatarTR = transform.Find(objectName);

						if(avatarTR == null)
						{
							throw new UnityException("Tree prefab malformed, cannot find " + objectName);
						}

						TreeAvatarSlotHandler treeAvatarSlotHandler = avatarTR.gameObject.GetComponent<TreeAvatarSlotHandler>();

						if(treeAvatarSlotHandler == null)
						{
							throw new UnityException("Tree prefab malformed, cannot find component TreeAvatarSlotHandler  on " + avatarTR.gameObject);
						}

						if (playerIndexInMatch % 2 == 0)
						{
							matchInTree.treeAvatarSlotHandler1 = treeAvatarSlotHandler;
							matchInTree.avatarView1 = GenerateAvatarForPlayer(avatarTR.gameObject.name).GetComponent<AvatarView>();

							if (round > 1)
							{
								// Match j of a round is fed by matches 2j and 2j+1 of the previous
								// round. For example, round 2 match 1 links to round 1 matches 2
								// and 3. The previous round is always built first, so the index
								// exists.
								matchInTree.previousMatch1 = playerMatchesTreeByRound[round - 1][Mathf.FloorToInt(matchIndex * 2)];
							}
						}
						else
						{
							matchInTree.treeAvatarSlotHandler2 = treeAvatarSlotHandler;
							matchInTree.avatarView2 = GenerateAvatarForPlayer(avatarTR.gameObject.name).GetComponent<AvatarView>();
							if (round > 1)
							{
								matchInTree.previousMatch2 = playerMatchesTreeByRound[round - 1][Mathf.FloorToInt((matchIndex * 2)) + 1];
							}
						}

						playerIndexInRound++;

						// One slot per frame spreads avatar creation out: 14 frames for the 7
						// matches of a three-round tree.
						yield return null;
					}
				}
			}

			// The winner's avatar has no tree node; it is attached directly by slot name and is
			// the target of AnimateWinnerToCup.
			winnerAvatar = GenerateAvatarForPlayer("round4_player0_tree_slot").GetComponent<AvatarView>();

			BreadcrumbsTimeTracker.Instance.Track(treeRound, "Holders appear");
		}

		protected virtual IEnumerator StartTheDo()
		{
			Log("TVM", "Do the do");

			// The same finished check appears in Init, VerticalScrollAuto, GenerateRibbon and
			// HasFinishedTournament; all must agree or the ribbon, cup and branch below disagree.
			bool isAfterRound3 = useDummyData ? GetCurrentRound() == 4 : tournament.IsFinishedWithFinalePlayed();
			if (isAfterRound3)
			{
				winnerGO.SetActive(true);

				// Earlier rounds are filled with loadingForRound1 false: no random delay, no close
				// callback, no transition tags.
				this.PopulateRoundAvatars(1, false);
				yield return null;
				this.PopulateRoundAvatars(2, false);
				yield return null;
				this.PopulateRoundAvatars(3, false);

				AnimateWinnerToCup();

				yield return null;
			}
			else
			{
				winnerGO.SetActive(false);

				switch(GetCurrentRound())
				{
					case 1:
					{
						BreadcrumbsTimeTracker.Instance.Track(GetTreeRoundAction(), "Loading players");
						// Only round 1 simulates opponents loading; its callbacks start
						// WaitAndClose once all eight players are attached.
						this.PopulateRoundAvatars(1);
					}
					break;
					case 2:
					{
						this.PopulateRoundAvatars(1, false);
						yield return null;
						// Round 1 is filled first because AnimateWinnersBetweenRounds reads the
						// winners from the previous round's nodes.
						this.AnimateWinnersBetweenRounds(2);
					}
					break;
					case 3:
					{
						this.PopulateRoundAvatars(1, false);
						yield return null;
						this.PopulateRoundAvatars(2, false);
						yield return null;
						this.AnimateWinnersBetweenRounds(3);
					}
					break;
					default:
						// Any round other than 1–3 that is not a finished tournament stops here.
						throw new UnityException("TVM + Does not know what to do with round");
				}
			}
		}

		public int GetCurrentRound()
		{
			if (useDummyData)
			{
				return dummyRound;
			}
			else
			{
				return tournament.GetRoundNumber();
			}
		}

		public bool HasFinishedTournament()
		{
			bool result = useDummyData ? GetCurrentRound() == 4 : tournament.IsFinishedWithFinalePlayed();
			return result;
		}

		public TournamentType GetTournamentType()
		{
			return tournament.GetTournamentType();
		}

		/**********************************
		 **  HELPERS
		 **********************************/

		private void VerticalScrollAuto()
		{
			// Round 1 keeps the tree at its prefab position. Later rounds jump instantly so the
			// previous round's column, or WinnerLeftPosition after the final, sits at the left
			// edge.
			if (GetCurrentRound() > 1)
			{
				RectTransform newPosition = transform.Find("TourneyTree/Round" + (GetCurrentRound()-1)).gameObject.GetComponent<RectTransform>();
				bool isAfterRound3 = useDummyData ? GetCurrentRound() == 4 : tournament.IsFinishedWithFinalePlayed();
				if (isAfterRound3)
				{
					newPosition = transform.Find("TourneyTree/WinnerLeftPosition").gameObject.GetComponent<RectTransform>();
				}
				// Negating the column's left offset moves the tree left by the same amount, e.g. a
				// column at offsetMin.x 600 sets the tree's offsetMin to (-600, 0).
				MoveTreeAt(new Vector2(-newPosition.offsetMin.x, 0), 0f);
			}
		}

		private void MoveTreeAt(Vector3 newPosition, float duration = 0f)
		{
			RectTransform treeTransform = transform.Find("TourneyTree").gameObject.GetComponent<RectTransform>();

			// Only offsetMin is set, so the tree's anchored size changes along with its left edge.
			treeTransform.offsetMin = newPosition;
		}

		private void MoveTreeAtRound(int round, float duration = 0f)
		{
			BoardChannel.AtFinish endCallback = (atsuccess) => {};

			// The column is picked from the current round, not from round; round only switches to
			// WinnerLeftPosition when it equals maxRounds + 1.
			RectTransform middleGround = transform.Find("TourneyTree/Round" + (GetCurrentRound()-1)).gameObject.GetComponent<RectTransform>();
			if (round == maxRounds+1)
			{
				middleGround = transform.Find("TourneyTree/WinnerLeftPosition").gameObject.GetComponent<RectTransform>();
			}

			Vector3[] corners = new Vector3[4];
			middleGround.GetWorldCorners(corners);

			// GetWorldCorners fills bottom-left first, so this is the column's left edge in world
			// space.
			var firstCorner = corners[0];

			var deltaX = firstCorner.x - treePositionAnimator.transform.position.x;

			Vector3 finalPosition = treePositionAnimator.transform.position;
			// Shifts the tree left by how far that corner lies right of the tree's pivot. For
			// example, tree at x 100 and corner at x 400 gives deltaX 300 and a target x of -200.
			finalPosition.x -= deltaX;

			// Stops any running tween first so the new step does not compete with it.
			treePositionAnimator.ForceStopIfRunning(true);
			treePositionAnimator.AnimateAtPosition(new TweenPositionAnimatorStep(finalPosition, duration, Ease.Linear, 0f), endCallback, false);
		}

		private void PopulateRoundAvatars(int round, bool loadingForRound1 = true)
		{
			// Random loading delays and the local-only callback apply only to the round being
			// played, not to rounds redrawn as history.
			bool isCurrentRound = round == GetCurrentRound();

			List<PlayerMatch> playerMatches = this.GetRoundMatches(round);

			// Counts attachments still pending. Each player increments it, and both callbacks
			// below decrement it, so they share one count.
			int waitloadingForRound1Count = 0;

			BoardChannel.AtFinish callbackFinishingLoading = (atSuccess) => {
				waitloadingForRound1Count--;

				if (waitloadingForRound1Count <= 0)
				{
					string treeRound = this.GetTreeRoundAction();
					// When the filled round is the one just played, "All players loaded" is
					// tracked even if no close follows.
					if(round == GetCurrentRound()-1)
					{
						BreadcrumbsTimeTracker.Instance.Track(treeRound, "All players loaded");
					}

					if (loadingForRound1)
					{
						BreadcrumbsTimeTracker.Instance.Track(treeRound, "All players loaded");
						this.Log("TreeViewModel", "starting wait and close");
						this.StartCoroutine(this.WaitAndClose());
					}
				}};

			// Used for the opponent in the local player's match: it can close the tree but tracks
			// no breadcrumb.
			BoardChannel.AtFinish callbackFinishingLoadingOnlyForLocal = (atSuccess) => {
				waitloadingForRound1Count--;

				if (loadingForRound1 && waitloadingForRound1Count <= 0)
				{
					this.Log("TreeViewModel", "starting wait and close");
					this.StartCoroutine(this.WaitAndClose());
				}};

			for (int matchIndex = 0; matchIndex < playerMatches.Count; matchIndex++)
			{
				PlayerMatch playerMatch = playerMatches[matchIndex];

				// Assumes the tournament returns no more matches for the round than the tree
				// built; a longer list would overrun this index.
				PlayerMatchInTree playerMachInTree = playerMatchesTreeByRound[round][matchIndex];
				playerMachInTree.match = playerMatch;

				foreach (Player player in playerMatch.GetPlayerList())
				{
					waitloadingForRound1Count++;

					bool isPlayer1 = player == playerMatch.GetPlayer1();
					float loadingTime = 0f;
					if (loadingForRound1 && !player.isLocalPlayer && isCurrentRound)
					{
						// Non-local players in the current round appear after a random 0–5 s
						// delay. For example, a draw of -0.4 gives 0 and a draw of 3.2 gives 3.2
						// s.
						loadingTime = Math.Max(0f, UnityEngine.Random.Range(animationTimings["min_loading"], animationTimings["max_loading"]));
					}

					bool isLocalPlayerOnlyCallback = playerMatch.IsLocalPlayerMatch() && !player.isLocalPlayer;

					BoardChannel.AtFinish callback = loadingForRound1 && isLocalPlayerOnlyCallback && isCurrentRound ? callbackFinishingLoadingOnlyForLocal : callbackFinishingLoading;
					NodeTransitionCommonElement ntCommonElement = null;
					if (isPlayer1)
					{
						playerMachInTree.avatarView1.AttachModelWithDelay(playerMatch.GetPlayer1(), loadingTime, callback, loadingForRound1);

						// Both avatars of the local player's match get a transition tag while
						// round 1 loads; commonId marks which one is the user.
						if (loadingForRound1 && playerMatch.IsLocalPlayerMatch())
						{
							ntCommonElement = playerMachInTree.avatarView1.gameObject.AddComponent<NodeTransitionCommonElement>();
						}
					} 
					else
					{
						playerMachInTree.avatarView2.AttachModelWithDelay(playerMatch.GetPlayer2(), loadingTime, callback, loadingForRound1);

						if (loadingForRound1 && playerMatch.IsLocalPlayerMatch())
						{
							ntCommonElement = playerMachInTree.avatarView2.gameObject.AddComponent<NodeTransitionCommonElement>();
						}
					}
					if (ntCommonElement != null)
					{
						ntCommonElement.commonId = player.isLocalPlayer ? "user_avatar" : "opponent_avatar";
					}
				}
			}
		}

		private GameObject GenerateAvatarForPlayer(string slotName)
		{
			// Slot-only overload: spawns an empty masked avatar, used for the bracket
			// placeholders.
			BoardChannel.AtFinish callback = (success) => {};
			return GenerateAvatarForPlayer(null, slotName, 0, callback);
		}

		private GameObject GenerateAvatarForPlayer(Player player, string slotName)
		{
			BoardChannel.AtFinish callback = (success) => {};
			return GenerateAvatarForPlayer(player, slotName, 0, callback);
		}

		private GameObject GenerateAvatarForPlayer(Player player, string slotName, float loadingTime, BoardChannel.AtFinish finishLoadingCallback)
		{
			// Avatars come from the pool, so OnDestroy and the clone callback hand them back with
			// ReleaseObject rather than destroying them.
			GameObject avatarGO = PoolManager.SpawnObject(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("Avatar", "Avatar", null));

			if (player != null) 
			{
				if (loadingTime <= 0f)
				{
					avatarGO.GetComponent<AvatarView>().AttachModel(player);
				}
				else
				{
					// Only used when a positive delay is given; the two shorter overloads always
					// pass 0, so their avatars attach immediately or stay masked.
					avatarGO.GetComponent<AvatarView>().AttachModelWithDelay(player, loadingTime, finishLoadingCallback, false);
				}
			}
			else
			{
				avatarGO.GetComponent<AvatarView>().SetMask(false);
			}

			// A null slot name leaves the avatar unattached so the caller can parent it itself, as
			// the flying clones do.
			if (slotName != null)
			{
				EventBus.Instance.Publish(new SlotChannel.AttachGameObject(avatarGO.GetComponent<Insertable>(), slotName));
			}
			return avatarGO;
		}

		/// <summary>
		/// Only stores the PlayerMatch on each node by index; the avatars are not changed until the
		/// winner clones land.
		/// </summary>
		protected void FillNewMatches(int round)
		{
			List<PlayerMatch> roundMatches = GetRoundMatches(round);
			for (int matchIndex = 0; matchIndex < roundMatches.Count; matchIndex++)
			{
				PlayerMatch newMatch = roundMatches[matchIndex];
				PlayerMatchInTree playerMachInTree = playerMatchesTreeByRound[round][matchIndex];
				playerMachInTree.match = newMatch;
			}
		}

		protected IEnumerator MoveTreeNextRoundAndClose()
		{
			// Scrolls over winner_duration (2.5 s) and waits the same time before starting the
			// close delay.
			MoveTreeAtRound(GetCurrentRound() + 1, animationTimings["winner_duration"]);

			yield return new WaitForSeconds(animationTimings["winner_duration"]);

			this.Log("TreeViewModel", "starting wait and close");

			StartCoroutine(WaitAndClose());
		}

		protected virtual void AnimateWinnersBetweenRounds(int newRound)
		{
			FillNewMatches(newRound);

			// Only the local player's match counts here; the tree closes once both of its incoming
			// clones have landed.
			int myFutureMatchPlayersReady = 0;

			BoardChannel.AtFinish callbackFinishingLocalInMatch = (atSuccess) => {};

			BoardChannel.AtFinish callbackFinishingMyFutureMatch = (atSuccess) => {
				myFutureMatchPlayersReady++;

				if (myFutureMatchPlayersReady >= 2)
				{
					string treeRound = this.GetTreeRoundAction();
					BreadcrumbsTimeTracker.Instance.Track(treeRound, "Opponent transition end");
					this.Log("TreeViewModel", "starting wait and close");
					this.StartCoroutine(this.WaitAndClose());
				}};

			// For each new match, the avatar to move is whichever side of each feeding match holds
			// its winner, found by comparing the winner with player 1.
			foreach (PlayerMatchInTree playerMach in playerMatchesTreeByRound[newRound])
			{
				AvatarView currentAvatar1 = playerMach.avatarView1;
				AvatarView previousAvatar1;
				if (playerMach.previousMatch1 == null)
				{
					// These checks cover only the first feeding match; the second is read without
					// them.
					throw new UnityException("TVM previousMatch1 was null");
				}
				if (playerMach.previousMatch1.match == null)
				{
					throw new UnityException("TVM previousMatch1.match was null");
				}
				if (playerMach.previousMatch1.match.GetWinner() == null)
				{
					throw new UnityException("TVM previousMatch1.match has no winner");
				}
				if (playerMach.previousMatch1.match.GetPlayer1() == null)
				{
					throw new UnityException("TVM previousMatch1.match has no player1");
				}
				if (playerMach.previousMatch1.match.GetWinner() == playerMach.previousMatch1.match.GetPlayer1())
				{
					previousAvatar1 = playerMach.previousMatch1.avatarView1;
				}
				else
				{
					previousAvatar1 = playerMach.previousMatch1.avatarView2;
				}

				AvatarView currentAvatar2 = playerMach.avatarView2;
				AvatarView previousAvatar2;
				if (playerMach.previousMatch2.match.GetWinner() == playerMach.previousMatch2.match.GetPlayer1())
				{
					previousAvatar2 = playerMach.previousMatch2.avatarView1;
				}
				else
				{
					previousAvatar2 = playerMach.previousMatch2.avatarView2;
				}

				previousAvatar1.SetHightlight(true);
				previousAvatar2.SetHightlight(true);

				// Matches without the local player get a no-op callback, so their clones never
				// close the tree.
				var callback = (playerMach.match.IsLocalPlayerMatch()) ? callbackFinishingMyFutureMatch : callbackFinishingLocalInMatch;

				// Destination avatars show loading until a clone lands and its callback hides it.
				currentAvatar1.SetLoadingVisible(true);
				currentAvatar2.SetLoadingVisible(true);

				bool isLocalPlayerMatch = playerMach.match.IsLocalPlayerMatch();

				// Both sides run as separate coroutines, so each clone starts after its own random
				// delay.
				StartCoroutine(WaitMatchAndAnimateWinner(previousAvatar1, currentAvatar1, callback, isLocalPlayerMatch, newRound));
				StartCoroutine(WaitMatchAndAnimateWinner(previousAvatar2, currentAvatar2, callback, isLocalPlayerMatch, newRound));

				if (isLocalPlayerMatch)
				{
					NodeTransitionCommonElement ntCommonElement = currentAvatar1.gameObject.AddComponent<NodeTransitionCommonElement>();
					ntCommonElement.commonId = previousAvatar1.GetModel().isLocalPlayer ? "user_avatar" : "opponent_avatar";
					ntCommonElement = currentAvatar2.gameObject.AddComponent<NodeTransitionCommonElement>();
					ntCommonElement.commonId = previousAvatar2.GetModel().isLocalPlayer ? "user_avatar" : "opponent_avatar";
					BreadcrumbsTimeTracker.Instance.Track(GetTreeRoundAction(), "User transition start");
				}
			}
		}

		protected virtual IEnumerator WaitMatchAndAnimateWinner(AvatarView avatarToAnimate, AvatarView avatarEnd, BoardChannel.AtFinish callback, bool isLocalPlayerMatch, int round = 0)
		{
			// One frame's wait comes before any delay or clone is created.
			yield return null;

			// The local player's winner moves at once. Others wait a random 0–12 s; for example, a
			// draw of -1.5 means no wait and 7 means 7 s.
			if (!avatarToAnimate.GetModel().isLocalPlayer)
			{
				yield return StartCoroutine(Delay(Math.Max(0f, UnityEngine.Random.Range(animationTimings["min_progress"], animationTimings["max_progress"]))));
				if (isLocalPlayerMatch)
				{
					BreadcrumbsTimeTracker.Instance.Track(GetTreeRoundAction(), "Opponent decided");
				}
			}

			GenerateAvatarCloneAndAnimate(avatarToAnimate, avatarEnd, animationTimings["winner_duration"], callback, round);

			yield return null;
		}

		protected virtual void GenerateAvatarCloneAndAnimate(AvatarView avatarToAnimate, AvatarView avatarEnd, float duration, BoardChannel.AtFinish callback, int round)
		{
			// The clone is spawned with no slot so it can be parented under the Animations slot
			// and tweened freely.
			GameObject cloneGO = GenerateAvatarForPlayer(avatarToAnimate.GetModel(), null);
			cloneGO.transform.SetParent(animationsChild.transform.Find("slot"));
			cloneGO.name = avatarToAnimate.name + " Clone";
			GameObjectHelper.ResetLocalPositionScaleRotation(cloneGO, false);

			cloneGO.GetComponent<AvatarView>().SetHightlight(true);

			List<TweenPositionAnimatorStep> steps = new List<TweenPositionAnimatorStep>();
			// The zero-duration first step snaps the clone onto the source avatar before the path
			// steps run.
			steps.Add(new TweenPositionAnimatorStep(avatarToAnimate.transform.position, 0f, Ease.Linear, 0f));

			if (complicatedAvatarAnimation)
			{
				GenerateAvatarCloneTrajectoryComplex(avatarToAnimate, avatarEnd, duration, steps);
			}
			else
			{
				GenerateAvatarCloneTrajectoryDirect(avatarToAnimate, avatarEnd, duration, steps);
			}

			BoardChannel.AtFinish animationCallback = (success) =>
			{
				try
				{
					if (avatarToAnimate != null && avatarToAnimate.GetModel() != null && avatarToAnimate.GetModel().isLocalPlayer)
					{
						// round - 1 is reported, so a move into round 2 reports 1 and the cup move
						// (round 4) reports 3.
						EventBus.Instance.Publish(new TournamentTreeChannel.LocalPlayerAvatarAnimationFinished(avatarEnd.gameObject.transform.position, round - 1));
					}

					// The clone goes back to the pool before the destroyed-tree check, so it is
					// released in both cases.
					cloneGO.GetComponent<AvatarView>().ReleaseObject();

					if (bracketManager == null || avatarToAnimate == null || avatarToAnimate.GetModel() == null)
					{
						Logger.Warn("Avatar animation finished after tree was destroyed!");
						// Returning here skips callback.Invoke, so nothing waiting on this
						// animation is notified after the tree is gone.
						return;
					}

					avatarEnd.AttachModel(avatarToAnimate.GetModel());
					avatarEnd.SetHightlight(true);
					avatarEnd.SetLoadingVisible(false);
					bracketManager.Hightlight(avatarToAnimate, true);
					bracketManager.Hightlight(avatarEnd, false);

				}
				catch (Exception e)
				{
					// An exception is only logged, and callback still runs below so the waiting
					// counters keep advancing.
					Debug.LogException(e);
				}
				callback.Invoke(true);
			};

			TweenPositionAnimator animator = cloneGO.GetComponent<TweenPositionAnimator>();
			// The clone's animator comes from the pooled prefab and may still hold an earlier
			// tween.
			animator.ForceStopIfRunning(false);
			animator.AnimateAtPosition(steps, animationCallback, false);
		}

		private void GenerateAvatarCloneTrajectoryDirect(AvatarView avatarToAnimate, AvatarView avatarEnd, float duration, List<TweenPositionAnimatorStep> steps)
		{
			// One eased step straight to the target, using the whole duration.
			steps.Add(new TweenPositionAnimatorStep(avatarEnd.transform.position, duration, Ease.OutCubic, 0f));
		}

		private void GenerateAvatarCloneTrajectoryComplex(AvatarView avatarToAnimate, AvatarView avatarEnd, float duration, List<TweenPositionAnimatorStep> steps)
		{
			List<float> distances = new List<float>();
			List<float> timeDistribution = new List<float>();
			List<float> durations = new List<float>();

			float totalDist = 0;

			// Half a second is reserved for the pause step, and the rest is split by distance
			// across the three moves.
			duration -= 0.5f;
			distances.Add((avatarEnd.transform.position.x - avatarToAnimate.transform.position.x) / 2);
			distances.Add(Mathf.Abs(avatarEnd.transform.position.y - avatarToAnimate.transform.position.y));
			// For example, from (0,0) to (4,3) with duration 2.5: 2.0 s is split by distances 2,
			// 3, 2 (total 7) into about 0.57 s, 0.86 s and 0.57 s.
			distances.Add((avatarEnd.transform.position.x - avatarToAnimate.transform.position.x) / 2);

			foreach (float dist in distances)
			{
				totalDist += dist;
			}
			foreach (float dist in distances)
			{
				timeDistribution.Add(dist / totalDist);
			}
			foreach (float proportion in timeDistribution)
			{
				durations.Add(duration * proportion);
			}

			// The path runs horizontally halfway, then vertically to the target height, holds 0.5
			// s in place, then finishes horizontally.
			steps.Add(new TweenPositionAnimatorStep(new Vector3(avatarToAnimate.transform.position.x + distances[0], avatarToAnimate.transform.position.y), durations[0], Ease.Linear, 0));
			steps.Add(new TweenPositionAnimatorStep(new Vector3(avatarToAnimate.transform.position.x + distances[0], avatarEnd.transform.position.y), durations[1], Ease.Linear, 0));
			steps.Add(new TweenPositionAnimatorStep(new Vector3(avatarToAnimate.transform.position.x + distances[0], avatarEnd.transform.position.y), 0.5f, Ease.Linear, 0));
			steps.Add(new TweenPositionAnimatorStep(avatarEnd.transform.position, durations[2], Ease.Linear, 0));
		}

		////////////////////////////////////
		// Tournament API
		//////////////////////////////////

		private List<PlayerMatch> GetRoundMatches(int round)
		{
			// The dummy bracket always has the local player win every match, so debug runs always
			// reach the winner path.
			if (useDummyData)
			{
				// Create fake Local Player 
				Player superPlayer = new Player("1");
				Player otro = new Player("2");

				Player algo = new Player("3");
				Player otro2 = new Player("4");

				Player jugador5 = new Player("5");
				Player jugador6 = new Player("6");


				Player jugador7 = new Player("7");


				Player jugadorLocal = new Player();
				jugadorLocal.isLocalPlayer = true;


				// Fake the matches
				PlayerMatch match1 = new PlayerMatch(superPlayer, jugadorLocal);
				match1.SetWinner(jugadorLocal);
				PlayerMatch match2 = new PlayerMatch(otro, algo);
				match2.SetWinner(algo);
				PlayerMatch match3 = new PlayerMatch(otro2, jugador5);
				match3.SetWinner(jugador5);
				PlayerMatch match4 = new PlayerMatch(jugador6, jugador7);
				match4.SetWinner(jugador6);

				PlayerMatch match5 = new PlayerMatch(match1.GetWinner(), match2.GetWinner());
				match5.SetWinner(jugadorLocal);
				PlayerMatch match6 = new PlayerMatch(match3.GetWinner(), match4.GetWinner());
				match6.SetWinner(match3.GetWinner());

				PlayerMatch match7 = new PlayerMatch(match5.GetWinner(), match6.GetWinner());
				match7.SetWinner(jugadorLocal);


				switch (round)
				{
				case 1:
					return new List<PlayerMatch>(){match1, match2, match3, match4};
				case 2:
					return new List<PlayerMatch>(){match5, match6};
				case 3:
					return new List<PlayerMatch>(){match7};
				default:
					// Round 4 and beyond have no matches, so PopulateRoundAvatars does nothing for
					// them.
					return new List<PlayerMatch>();
				}
			}
			else
			{
				// In real mode, the list shape must match the tree: 4, 2 and 1 matches for rounds
				// 1–3.
				return tournament.GetPlayerMatches(round);
			}
		}

		protected virtual IEnumerator WaitAndClose()
		{
			// For example, round 2 waits 1.5 s. A round outside 1–4 has no key and the dictionary
			// indexer throws.
			float toWait = this.animationTimings["wait_before_round" + GetCurrentRound()];
			if(HasFinishedTournament()) 
			{
				toWait = animationTimings["wait_before_round4"];
			}

			yield return StartCoroutine(Delay(toWait));
			TreeModal modal = this.gameObject.GetComponent<TreeModal>();
			// The tree can run without a TreeModal; then only the close breadcrumb is tracked.
			if(modal != null)
			{
				modal.TreeFinished();
			}

			BreadcrumbsTimeTracker.Instance.Track(GetTreeRoundAction(), "Close");
		}

		/**********************************
		 **  WINNER ANIMATION
		 **********************************/

		private void GenerateRibbon()
		{
			GameObject ribbon = Instantiate(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("TopRibbon", "Ribbon", null)) as GameObject;
			ribbon.transform.SetParent(transform);
			GameObjectHelper.ResetLocalPositionScaleRotation(ribbon, false);

			// The round number is substituted into the localized text; after the final it is
			// replaced by the win text below.
			string ribbonText = Language.Get("GAME_START_ROUND", new Dictionary<string, string>(){{"round_number", GetCurrentRound().ToString()}});
			bool hasFinishedTournament = useDummyData ? GetCurrentRound() == 4 : tournament.IsFinishedWithFinalePlayed();
			if (hasFinishedTournament)
			{
				ribbonText = Language.Get("GAME_YOU_WIN");
			}
			ribbon.GetComponent<RibbonViewModel>().Init(ribbonText, RibbonViewModel.Backgrounds.TournamentRed);
		}

		private void HideCup()
		{
			// Used only in transition mode after the final, where the cup is not moved to the
			// centre.
			GameObject cupGO = transform.Find("TourneyTree/Winner/round4_player0/Cup").gameObject;
			cupGO.SetActive(false);
		}

		private void AnimateWinnerToCup()
		{
			EventBus.Instance.Publish(new TournamentChannel.TournamentTreeCupAnimationStarted());

			// The final is the only match in round maxRounds.
			PlayerMatchInTree lastMatch = playerMatchesTreeByRound[maxRounds][0];

			AvatarView avatarView;
			if (lastMatch.match.GetWinner() == lastMatch.match.GetPlayer1())
			{
				avatarView = lastMatch.avatarView1;
			}
			else
			{
				avatarView = lastMatch.avatarView2;
			}

			// After the champion lands on the winner slot, it is tagged as the user for the
			// transition before the tree fades.
			BoardChannel.AtFinish callback = (atSuccess) => {
				NodeTransitionCommonElement ntCommonElement = winnerAvatar.gameObject.AddComponent<NodeTransitionCommonElement>();
				ntCommonElement.commonId = "user_avatar";

				StartCoroutine(FadeOutTreeAndClose());
			};

			BreadcrumbsTimeTracker.Instance.Track(GetTreeRoundAction(), "User transition start");

			// Passing false for isLocalPlayerMatch skips the "Opponent decided" breadcrumb, and
			// maxRounds + 1 makes the clone report round 3.
			StartCoroutine(WaitMatchAndAnimateWinner(avatarView, winnerAvatar, callback, false, maxRounds + 1));
		}

		protected IEnumerator FadeOutTreeAndClose()
		{
			string treeRound = GetTreeRoundAction();
			BreadcrumbsTimeTracker.Instance.Track(treeRound, "Fade out start");
			// All three round columns and the winner's bracket line fade to alpha 0 over
			// fade_out_tree (2 s).
			AnimationHelper.FadeCanvasObjectAndChilds(transform.Find("TourneyTree/Round1").gameObject, 0, animationTimings["fade_out_tree"]);
			AnimationHelper.FadeCanvasObjectAndChilds(transform.Find("TourneyTree/Round2").gameObject, 0, animationTimings["fade_out_tree"]);
			AnimationHelper.FadeCanvasObjectAndChilds(transform.Find("TourneyTree/Round3").gameObject, 0, animationTimings["fade_out_tree"]);
			AnimationHelper.FadeCanvasObjectAndChilds(transform.Find("TourneyTree/Winner/round4_player0/round4_player0_bracket_in").gameObject, 0, animationTimings["fade_out_tree"]);
			// Movement starts halfway through the fade, after 1 s.
			yield return new WaitForSeconds(animationTimings["fade_out_tree"] / 2);

			GameObject avatarSlotGO = transform.Find("TourneyTree/Winner/round4_player0/round4_player0_tree_slot").gameObject;

			// Center the winner!
			BoardChannel.AtFinish atFinishMovingToCenter = (success) =>
			{
				this.Log("TreeViewModel", "starting wait and close");
				// The close delay begins only when the winner slot has reached the screen centre.
				this.StartCoroutine(WaitAndClose());
			};

			TweenPositionAnimator avatarSlotAnimator = avatarSlotGO.GetComponent<TweenPositionAnimator>();
			TweenPositionAnimatorStep avatarSlotLanding = new TweenPositionAnimatorStep(AnimationHelper.GetCanvasPositionOfCenterScreen(GetMyCanvas()), animationTimings["move_cup_center"], Ease.Linear, 0);
			avatarSlotAnimator.AnimateAtPosition(avatarSlotLanding, atFinishMovingToCenter, false);

			if (!isWithTransition)
			{
				// Center the cup!!
				BoardChannel.AtFinish whatever = (success) => {};

				GameObject cupGO = transform.Find("TourneyTree/Winner/round4_player0/Cup").gameObject;

				// The cup's offset is a quarter of the world-space point of the screen's top-left
				// corner, with x zeroed, so it sits above the centred winner.
				Vector3 cupOffset = Camera.main.ScreenToWorldPoint(new Vector3(0f, Screen.height, 0f)) * 0.25f;
				cupOffset.x = 0;
				Vector3 cupFinalPos = AnimationHelper.GetCanvasPositionOfCenterScreen(GetMyCanvas()) + cupOffset;
				TweenPositionAnimator cupAnimator = cupGO.GetComponent<TweenPositionAnimator>();
				TweenPositionAnimatorStep cupsLanding = new TweenPositionAnimatorStep(cupFinalPos, animationTimings["move_cup_center"], Ease.Linear, 0);
				cupAnimator.AnimateAtPosition(cupsLanding, whatever, false);
			}
		}
		
		void OnDestroy()
		{
			// Read before tournament is nulled below, since HasFinishedTournament depends on it.
			bool hasFinishedTournament = HasFinishedTournament();
			// workaround para evitar nulls en OnDestroy... 
			if (playerMatchesTreeByRound != null)
			{
				for (int round = 1; round <= maxRounds; round++)
				{
					if (playerMatchesTreeByRound != null && playerMatchesTreeByRound.ContainsKey(round))
					{
						foreach (PlayerMatchInTree playerMach in playerMatchesTreeByRound[round])
						{
							// Bracket avatars go back to the pool only when the tournament is
							// finished; otherwise only the references are dropped.
							if (hasFinishedTournament)
							{
								playerMach.avatarView1.ReleaseObject();
								playerMach.avatarView2.ReleaseObject();
							}
							playerMach.avatarView1 = null;
							playerMach.avatarView2 = null;
							playerMach.match = null;
							playerMach.previousMatch1 = null;
							playerMach.previousMatch2 = null;
							playerMach.treeAvatarSlotHandler1 = null;
							playerMach.treeAvatarSlotHandler2 = null;
						}
					}
				}
			}
			// Nulling these, especially bracketManager, is how a late clone callback detects that
			// the tree is gone and bails out.
			playerMatchesTreeByRound = null;
			animationsChild = null;
			tournament = null;
			winnerAvatar = null;
			bracketManager = null;
			treePositionAnimator = null;
		}
	}
}
