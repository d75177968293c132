/*
 * Fills the single player results modal when it shows, from the tournament manager's last
 * EndGameResultSinglePlayer, announces the results animations, and after timeToRead seconds
 * finishes the modal. The modal handle comes from the attach event, so attach must come before
 * show; detach drops every bus listener this view added.
 */
using System.Collections;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.SinglePlayer
{
	/// <summary>
	/// The single player's game results (GameResults of the end after a win): the won game's score with its parts and the
	/// time played, as the game's EndGameResultSinglePlayer keeps them. It plays the results' sounds, stays for the
	/// reading time, then finishes, which goes on to the end's next screen.
	/// </summary>
	public class GameResultsSinglePlayerVM : MHMonoBehaviour, IModalEventListener
	{
		public Text ribbonText;
		public Text totalScoreText;
		public Text cardsScoreText;
		public Text undoBonusText;
		public Text wrongBonusText;
		public Text timeBonusText;
		public Text timeText;

		/// <summary>
		/// Seconds the results stay on screen before the modal finishes; WaitForSeconds counts them
		/// in scaled game time.
		/// </summary>
		public float timeToRead = 2f;

		private ModalViewModel myModalView;

		public void AtModalAttach(ModalChannel.AtModalAttach e)
		{
			// Kept for FinishAfterReading, which calls Finish on it.
			myModalView = e.modalViewModel;
		}

		public void AtModalShow(ModalChannel.AtModalShow e)
		{
			EndGameResultSinglePlayer gameResult = null;
			// The sticky provider request hands over the tournament manager; gameResult is read
			// right after subscribing, so the listener must have set it by then.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, ev => {
				gameResult = ev.instance.GetGameResult() as EndGameResultSinglePlayer;
			});

			PlayerScoreSinglePlayerData score = gameResult.GetScoreData();
			// The ribbon always shows the win text, since this modal follows a won game.
			ribbonText.text = Language.Get("GAME_END_4K_WIN");
			totalScoreText.text = score.GetTotal().ToString();
			cardsScoreText.text = score.scoreCards.ToString();
			undoBonusText.text = score.scoreUndoBonus.ToString();
			wrongBonusText.text = score.scoreWrongBonus.ToString();
			timeBonusText.text = score.scoreTimeBonus.ToString();
			// The time comes from the seconds the board timer had counted when the result was
			// made.
			timeText.text = SinglePlayerStatsManager.SecondsToNiceTime(gameResult.GetSecondsPlayed());

			EventBus.Instance.Publish(new TournamentChannel.GameResultsModalAnimationInStarted());
			EventBus.Instance.Publish(new TournamentChannel.GameResultsModalScoreAnimationStarted(gameResult.GetResult()));
			// Finishing waits in a coroutine so that the results stay readable before the modal
			// closes.
			StartCoroutine(FinishAfterReading());
		}

		private IEnumerator FinishAfterReading()
		{
			yield return new WaitForSeconds(timeToRead);
			// The out animation is announced before Finish, so its listeners react before the
			// modal moves on.
			EventBus.Instance.Publish(new TournamentChannel.GameResultsModalAnimationOutStarted());
			myModalView.Finish();
		}

		public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
		{
		}

		public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
		{
		}

		public void AtModalHide(ModalChannel.AtModalHide e)
		{
		}

		public void AtModalDetach(ModalChannel.AtModalDetach e)
		{
			// This also drops the tournament manager listener added in AtModalShow.
			EventBus.Instance.RemoveAllListeners(this);
		}

		public void AtModalEnter(ModalChannel.AtModalEnter e)
		{
		}

		public void AtModalExit(ModalChannel.AtModalExit e)
		{
		}

		public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
		{
		}

		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
		{
		}
	}
}
