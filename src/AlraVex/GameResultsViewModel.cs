/*
 * Builds and animates the end-of-match results panel. Init gets the tournament manager from an
 * EventBus listener, finds the local player and the opponent in the last played match, fills in
 * the background, ribbon, mascot, separators, avatars and names, then publishes the animate-in
 * event. DoScoreBreakdownAnimation counts scores up in three stages: cards sent, cards sent first,
 * then kings bonus. Each stage animates both totals and both category fields in parallel and waits
 * for all four before the running totals advance. After a reading pause it plays the "OutAnim"
 * tweens and publishes animate-out; OnAllAnimationsCompleted publishes the finished event with the
 * stored result.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex {
	public class GameResultsViewModel : MHMonoBehaviour, IGameResultsVM {

		/// <summary>
		/// Seconds between counter ticks in DoScoreAnimation, used only when there are no points to
		/// count.
		/// </summary>
		protected const float DEFAUlT_TIME_BETWEEN_ANIMATION_UPDATE = .03f;

		//prefabs
		public bool pauseDebugs;

		/// <summary>
		/// SetMascotGFX picks one sprite at random from the array that matches the result; a null
		/// or empty array hides the mascot image.
		/// </summary>
		public Sprite[] winMascots, loseMascots, drawMascots;
		
		/// <summary>
		/// The three backgrounds go to backgroundPlaceholder in SetCommonGFX; winRays is used for
		/// wins and normalRays for losses and draws in SetMascotGFX.
		/// </summary>
		public Sprite winBackground, loseBackground, drawBackground, winRays, normalRays;

		/// <summary>
		/// A null separator sprite leaves the separator images as they are.
		/// </summary>
		public Sprite winSeparator, loseSeparator, drawSeparator;
		
		//internal gameObjects
		public GameObject backgroundPlaceholder;
		public GameObject raysPlaceholder;
		public GameObject mascotPlaceholder;
		public GameObject ribbonPlaceholder;

		//user
		public GameObject userAvatarPlaceholder;
		public GameObject userNamePlaceholder;
		/// <summary>
		/// DoScoreAnimation writes the counted values into these Text fields during the breakdown.
		/// </summary>
		public Text userTotalScorePlaceholder;
		public Text userCardsSentPlaceholder;
		public Text userSentFirstPlaceholder;
		public Text userKingsBonusPlaceholder;

		//opponent
		public GameObject opponentAvatarPlaceholder;
		public GameObject opponentNamePlaceholder;
		public Text opponentTotalScorePlaceholder;
		public Text opponentCardsSentPlaceholder;
		public Text opponentSentFirstPlaceholder;
		public Text opponentKingsBonusPlaceholder;

		public Text ribbonText;
		public Image[] scoreBreakdownSeparators;
		
		// internal logic
		protected BaseTournamentManager tournamentManager;
		/// <summary>
		/// Init sets user and opponent; if either is null, the whole score breakdown is skipped.
		/// </summary>
		protected Player user;
		protected Player opponent;
		protected EndGameResult gameResult;

		
		/// <summary>
		/// Durations in seconds, chosen by GetScoreAnimationDuration: index 0 for up to 10 points,
		/// 1 for 11 to 30, 2 for more than 30. Index 1 is also the fallback when the difference is
		/// zero or negative.
		/// </summary>
		private readonly float[] ANIMATION_TOTAL_TIMINGS = new float[] { .7f, 1.1f, 1.4f };

		/// <summary>
		/// The values are used as point thresholds after casting to int.
		/// </summary>
		private enum POINTS_SCORED_STEPS
		{
			NO_POINTS = 0,
			TEN_POINTS = 10,
			THIRTY_POINTS = 30
		};


		#region Public

		public GameResultsViewModel() { }

		public void Init() {

			// The null check below only passes if this handler has already run while AddListener
			// was registering it.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) => {
				tournamentManager = ev.instance;
			});
			if (tournamentManager == null) {
				throw new UnityException("GameResultsViewModel init missing Tournament manager");
			}

			// Assumes the provided manager is a TournamentManager; any other type makes this cast
			// throw.
			PlayerMatch playerMatch = ((TournamentManager)tournamentManager).GetLastPlayedMatch();
			user = playerMatch.GetLocalPlayer();
			// The opponent is whichever match player is not the local player, by reference
			// comparison.
			opponent = (playerMatch.GetPlayer1() != user) ? playerMatch.GetPlayer1() : playerMatch.GetPlayer2();
			gameResult = (EndGameResult)tournamentManager.GetGameResult();

			// The order matters: SetRibbonText needs opponent, and all three steps read gameResult
			// through GetGameResult.
			SetCommonGFX();
			SetRibbonText();
			InitView();

			// trigger animate in messageBox
			EventBus.Instance.Publish(new TournamentChannel.GameResultsModalAnimationInStarted());

			if (Application.isEditor && pauseDebugs) {
				Debug.Break();
			}
		}

		public void DoScoreBreakdownAnimation() {
			StartCoroutine(StartScoreBreakdownAnimation());
		}

		#endregion

		#region Protected
		/// <summary>
		/// Every switch in this class goes through this call, so an override changes all of the
		/// result-based visuals and the event payload.
		/// </summary>
		protected virtual ResultType GetGameResult() {
			return gameResult.GetResult();
		}
		/// <summary>
		/// Despite its name, raysToSet holds the background sprite here. A result outside the
		/// listed cases leaves the background sprite null and the ribbon TournamentRed.
		/// </summary>
		protected virtual void SetCommonGFX() {

			Sprite raysToSet = null;
			RibbonViewModel.Backgrounds rayColor = RibbonViewModel.Backgrounds.TournamentRed;
			switch (GetGameResult()) {
				case ResultType.Won:
				case ResultType.Won4K:
					raysToSet = winBackground;
					rayColor = RibbonViewModel.Backgrounds.GameResultWin;
					break;
				case ResultType.Lost:
				case ResultType.Lost4K:
					raysToSet = loseBackground;
					rayColor = RibbonViewModel.Backgrounds.GameResultLose;
					break;
				case ResultType.Draw:
					raysToSet = drawBackground;
					rayColor = RibbonViewModel.Backgrounds.GameResultDraw;
					break;
			}

			// The ribbon is parented under the placeholder and its local transform is reset so it
			// sits at the placeholder's origin.
			GameObject ribbon = GameObject.Instantiate(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("TopRibbon", "Ribbon")) as GameObject;
			ribbon.transform.SetParent(ribbonPlaceholder.transform);
			GameObjectHelper.ResetLocalPositionScaleRotation(ribbon);
			ribbon.GetComponent<RibbonViewModel>().Init(null, rayColor);

			backgroundPlaceholder.GetComponent<Image>().sprite = raysToSet;
		}

		protected virtual void SetRibbonText() {
			// Only the time-up texts take the opponent_name value; the 4K texts are fetched
			// without it.
			Dictionary<string, string> values = new Dictionary<string, string> { { "opponent_name", TrimName(opponent.GetFirstName()) } } ;
			string ribbonTextValue = string.Empty;
			switch (GetGameResult()) {
				case ResultType.Won:
					ribbonTextValue = Language.Get("GAME_END_TIME_UP_WIN", values);
					break;
				case ResultType.Won4K:
					ribbonTextValue = Language.Get("GAME_END_4K_WIN");
					break;
				case ResultType.Lost:
					ribbonTextValue = Language.Get("GAME_END_TIME_UP_LOSE", values);
					break;
				case ResultType.Lost4K:
					ribbonTextValue = Language.Get("GAME_END_4K_LOSE");
					break;
				case ResultType.Draw:
					ribbonTextValue = Language.Get("GAME_END_TIME_UP_DRAW", values);
					break;
			}

			// When the full time ran out, the time-up text is put in front with a space, giving
			// for example "<GAME_END_TIME_UP> <GAME_END_TIME_UP_WIN>".
			if (gameResult.GetWasFullTimeElapsed())
				ribbonTextValue = Language.Get("GAME_END_TIME_UP") + " " + ribbonTextValue;

			ribbonText.text = ribbonTextValue;
		}

		protected virtual void InitView() {

			// The mascot, separators, avatars and names are set only when a tournament manager is
			// present.
			if (tournamentManager != null) {
				SetMascotGFX();
				SetSeperatorGFX();
				SetAvatarForPlayer(user, userAvatarPlaceholder);
				SetAvatarForPlayer(opponent, opponentAvatarPlaceholder);
				SetNameForPlayer(user, userNamePlaceholder);
				SetNameForPlayer(opponent, opponentNamePlaceholder);
			}
		}

		protected void SetMascotGFX() {

			Sprite raysToSet = null;
			Sprite mascotToSet = null;
			switch (GetGameResult()) {
				case ResultType.Won:
				case ResultType.Won4K:
					raysToSet = winRays;
					if (winMascots != null && winMascots.Length > 0) {
						mascotToSet = winMascots[UnityEngine.Random.Range(0, winMascots.Length)];
					}
					break;
				case ResultType.Lost:
				case ResultType.Lost4K:
					raysToSet = normalRays;
					if (loseMascots != null && loseMascots.Length > 0) {
						mascotToSet = loseMascots[UnityEngine.Random.Range(0, loseMascots.Length)];
					}
					break;
				case ResultType.Draw:
					raysToSet = normalRays;
					if (drawMascots != null && drawMascots.Length > 0) {
						mascotToSet = drawMascots[UnityEngine.Random.Range(0, drawMascots.Length)];
					}
					break;
			}

			// Without a mascot sprite the image is disabled rather than left showing its default
			// sprite.
			if (mascotToSet != null) {
				mascotPlaceholder.GetComponent<Image>().sprite = mascotToSet;
				mascotPlaceholder.GetComponent<Image>().SetNativeSize();
			}
			else {
				mascotPlaceholder.GetComponent<Image>().enabled = false;
			}

			// When no rays sprite is chosen, the rays image keeps its current sprite and enabled
			// state.
			if (raysToSet != null) {
				raysPlaceholder.GetComponent<Image>().sprite = raysToSet;
				raysPlaceholder.GetComponent<Image>().enabled = true;
				raysPlaceholder.GetComponent<Image>().SetNativeSize();
			}
		}

		protected void SetSeperatorGFX() {
			// A null separator array skips this step; each image gets the result's sprite only if
			// that sprite is assigned.
			if (scoreBreakdownSeparators == null)
				return;

			switch (GetGameResult()) {
				case ResultType.Won:
				case ResultType.Won4K:
					foreach (Image img in scoreBreakdownSeparators) {
						if (winSeparator != null) {
							img.sprite = winSeparator;
						}
					}
					break;
				case ResultType.Lost:
				case ResultType.Lost4K:
					foreach (Image img in scoreBreakdownSeparators) {
						if (loseSeparator != null) {
							img.sprite = loseSeparator;
						}
					}
					break;
				case ResultType.Draw:
					foreach (Image img in scoreBreakdownSeparators) {
						if (drawSeparator != null) {
							img.sprite = drawSeparator;
						}
					}
					break;
			}
		}

		protected void SetAvatarForPlayer(Player player, GameObject parentObject) {
			// The avatar comes from the pool, is bound to the player and highlighted, reparented
			// with a reset transform, and only then activated.
			GameObject avatarObj = PoolManager.SpawnObject(Jalbelio.ResourceLoading.ResourceLoader.LoadPrefab("Avatar", "Avatar"));
			avatarObj.GetComponent<AvatarView>().AttachModel(player);
			avatarObj.GetComponent<AvatarView>().SetHightlight(true);

			avatarObj.transform.SetParent(parentObject.transform);
			GameObjectHelper.ResetLocalPositionScaleRotation(avatarObj);

			avatarObj.SetActive(true);
		}

		protected void SetNameForPlayer(Player player, GameObject parentObject) {
			string name = player.GetFirstName();
			parentObject.GetComponent<Text>().text = TrimName(name);
		}

		/// <summary>
		/// Cuts the name at the first space, or at the first hyphen if there is no space. A space
		/// at index 0 counts as none. Examples: "Ab Cd" gives "Ab", "Ab-Cd" gives "Ab", and "Ab-Cd
		/// Ef" gives "Ab-Cd" because the space wins. A null name throws.
		/// </summary>
		protected static string TrimName(string name) {
			// check if first name
			int nameBreak = name.IndexOf(" ");
			int breakLine = name.IndexOf("-");
			int maxIndex = nameBreak > 0 ? nameBreak : breakLine > 0 ? breakLine : 0;
			if (maxIndex > 0) {
				name = name.Substring(0, maxIndex);
			}
			return name;
		}

		/// <summary>
		/// Counts the total field from startValue, so each stage carries on from where the previous
		/// one stopped.
		/// </summary>
		protected IEnumerator SetTotalScoreForPlayer(Player player, Text parentObject, int startValue, int valueToReach, float animationTime) {
			yield return StartCoroutine(DoScoreAnimation(parentObject, startValue, valueToReach, animationTime));
		}

		protected IEnumerator SetCardsSentForPlayer(Player player, Text parentObject, float animationTime) {
			yield return StartCoroutine(DoScoreAnimation(parentObject, 0, player.gameData.CardsSent, animationTime));
		}

		protected IEnumerator SetSentFirstForPlayer(Player player, Text parentObject, float animationTime) {
			yield return StartCoroutine(DoScoreAnimation(parentObject, 0, player.gameData.CardsSentFirst, animationTime));
		}

		protected IEnumerator SetKingsBonusForPlayer(Player player, Text parentObject, float animationTime) {
			yield return StartCoroutine(DoScoreAnimation(parentObject, 0, player.gameData.KingsBonus, animationTime));
		}

		/// <summary>
		/// The exception is logged and swallowed so a failing subscriber cannot stop the breakdown
		/// coroutine.
		/// </summary>
		protected virtual void TriggerStartScoringEvents()
		{
			try
			{
				EventBus.Instance.Publish(new TournamentChannel.GameResultsModalScoreAnimationStarted(GetGameResult()));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		protected IEnumerator StartScoreBreakdownAnimation()
		{
			if (user != null && opponent != null)
			{
				TriggerStartScoringEvents();
				ParallelCoroutines parralelCoroutines = new ParallelCoroutines(this);
				int totalUserScore = 0;
				int totalOpponentScore = 0;

				float animationTime = ANIMATION_TOTAL_TIMINGS[1];

				// Both sides use the longer of their two durations so the rows finish together.
				// For example, a user who sent 5 cards gets 0.7 s and an opponent who sent 25 gets
				// 1.1 s, so both use 1.1 s.
				animationTime = Mathf.Max(
					GetScoreAnimationDuration(totalUserScore, totalUserScore + user.gameData.CardsSent),
					GetScoreAnimationDuration(totalOpponentScore, totalOpponentScore + opponent.gameData.CardsSent)
				);

				parralelCoroutines.StartSubtask(SetTotalScoreForPlayer(user, userTotalScorePlaceholder, totalUserScore, totalUserScore + user.gameData.CardsSent, animationTime));
				parralelCoroutines.StartSubtask(SetTotalScoreForPlayer(opponent, opponentTotalScorePlaceholder, totalOpponentScore, totalOpponentScore + opponent.gameData.CardsSent, animationTime));
				parralelCoroutines.StartSubtask(SetCardsSentForPlayer(user, userCardsSentPlaceholder, animationTime));
				parralelCoroutines.StartSubtask(SetCardsSentForPlayer(opponent, opponentCardsSentPlaceholder, animationTime));
				yield return parralelCoroutines.WaitForAll();

				if (Application.isEditor && pauseDebugs)
				{
					Debug.Break();
				}

				// The running totals advance only after the stage's animations are done, which
				// gives the next stage its start values.
				totalUserScore += user.gameData.CardsSent;
				totalOpponentScore += opponent.gameData.CardsSent;

				animationTime = Mathf.Max(
					GetScoreAnimationDuration(totalUserScore, totalUserScore + user.gameData.CardsSentFirst),
					GetScoreAnimationDuration(totalOpponentScore, totalOpponentScore + opponent.gameData.CardsSentFirst)
				);

				parralelCoroutines.StartSubtask(SetTotalScoreForPlayer(user, userTotalScorePlaceholder, totalUserScore, totalUserScore + user.gameData.CardsSentFirst, animationTime));
				parralelCoroutines.StartSubtask(SetTotalScoreForPlayer(opponent, opponentTotalScorePlaceholder, totalOpponentScore, totalOpponentScore + opponent.gameData.CardsSentFirst, animationTime));
				parralelCoroutines.StartSubtask(SetSentFirstForPlayer(user, userSentFirstPlaceholder, animationTime));
				parralelCoroutines.StartSubtask(SetSentFirstForPlayer(opponent, opponentSentFirstPlaceholder, animationTime));
				yield return parralelCoroutines.WaitForAll();
				totalUserScore += user.gameData.CardsSentFirst;
				totalOpponentScore += opponent.gameData.CardsSentFirst;

				// The kings-bonus event depends only on the user's bonus being non-zero, not on
				// the opponent's.
				if (user.gameData.KingsBonus != 0) {
					EventBus.Instance.Publish(new TournamentChannel.GameResultsModalKingBonusAnimationStarted());
				}

				animationTime = Mathf.Max(
					GetScoreAnimationDuration(totalUserScore, totalUserScore + user.gameData.KingsBonus),
					GetScoreAnimationDuration(totalOpponentScore, totalOpponentScore + opponent.gameData.KingsBonus)
				);

				parralelCoroutines.StartSubtask(SetTotalScoreForPlayer(user, userTotalScorePlaceholder, totalUserScore, totalUserScore + user.gameData.KingsBonus, animationTime));
				parralelCoroutines.StartSubtask(SetTotalScoreForPlayer(opponent, opponentTotalScorePlaceholder, totalOpponentScore, totalOpponentScore + opponent.gameData.KingsBonus, animationTime));
				parralelCoroutines.StartSubtask(SetKingsBonusForPlayer(user, userKingsBonusPlaceholder, animationTime));
				parralelCoroutines.StartSubtask(SetKingsBonusForPlayer(opponent, opponentKingsBonusPlaceholder, animationTime));
				yield return parralelCoroutines.WaitForAll();
				if (Application.isEditor && pauseDebugs)
				{
					Debug.Break();
				}

				totalUserScore += user.gameData.KingsBonus;
				totalOpponentScore += opponent.gameData.KingsBonus;
			}

			
			// The reading pause and the close sequence still run when the breakdown was skipped.
			yield return new WaitForSeconds(GetTimeToWaitToRead());
			AtTimerFinished();
		}

		protected virtual float GetTimeToWaitToRead()
		{
			return 2f;
		}

		/// <summary>
		/// The tick is animationTime divided by the number of points, but the loop shows both ends
		/// inclusive. For example, 0 to 20 over 1.1 s shows 21 values at 0.055 s each, about 1.155
		/// s. When the values are equal, one value is shown for 0.03 s. When the target is below
		/// the start, nothing is written.
		/// </summary>
		protected IEnumerator DoScoreAnimation(Text textComponent, int startValue, int valueToReach, float animationTime) {
			float timeToWait = DEFAUlT_TIME_BETWEEN_ANIMATION_UPDATE;
			var pointsCount = valueToReach - startValue;
			if(pointsCount > 0) {
				timeToWait = animationTime / (valueToReach - startValue);
			}

			int currentValue = startValue;
			while (currentValue <= valueToReach) {
				textComponent.text = currentValue.ToString();
				yield return new WaitForSeconds(timeToWait);
				currentValue++;
			}

			yield return null;
		}

		/// <summary>
		/// Examples: a difference of 10 gives 0.7, 11 gives 1.1, 31 gives 1.4, and 0 gives the 1.1
		/// fallback.
		/// </summary>
		protected float GetScoreAnimationDuration(int startValue, int valueToReach) {
			float resultTime = ANIMATION_TOTAL_TIMINGS[1];
			int scoreDifference = valueToReach - startValue;
			if (scoreDifference > 0) {
				if (scoreDifference <= (int)POINTS_SCORED_STEPS.TEN_POINTS) {
					resultTime = ANIMATION_TOTAL_TIMINGS[0];
				}

				if (scoreDifference > (int)POINTS_SCORED_STEPS.TEN_POINTS && scoreDifference <= (int)POINTS_SCORED_STEPS.THIRTY_POINTS) {
					resultTime = ANIMATION_TOTAL_TIMINGS[1];
				}

				if (scoreDifference > (int)POINTS_SCORED_STEPS.THIRTY_POINTS) {
					resultTime = ANIMATION_TOTAL_TIMINGS[2];
				}
			}

			return resultTime;
		}

		public void SpeedUpAnimations() {
		}
		#endregion

		#region Cleanup
		/// <summary>
		/// Plays every DOTween tween registered with the id "OutAnim", then announces the
		/// animate-out.
		/// </summary>
		protected virtual void AtTimerFinished() {
			List<Tween> listTween = DOTween.TweensById("OutAnim");
			foreach(Tween tween in listTween) {
				tween.Play();
			}

			// trigger animate out messageBox
			EventBus.Instance.Publish(new TournamentChannel.GameResultsModalAnimationOutStarted());
		}

		public void OnAllAnimationsCompleted() {
			if (Application.isEditor && pauseDebugs) {
				Debug.Break();
			}

			// Sends the stored EndGameResult with the finished event.
			EventBus.Instance.Publish(new TournamentChannel.GameResultsModalFinished(gameResult));
		}

		#endregion

		/// <summary>
		/// Removes every listener registered with this object as owner, including the tournament
		/// manager provider listener from Init.
		/// </summary>
		protected void OnDestroy() {
			EventBus.Instance.RemoveAllListeners(this);
		}
	}
}
