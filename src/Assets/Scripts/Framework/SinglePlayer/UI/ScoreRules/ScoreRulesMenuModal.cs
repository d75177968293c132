/*
 * Modal that lists the single-player scoring rules. Start writes each scoring value from
 * SingleScoreMHModule into its label and fills the timer explanation from a localized string. The
 * close button finishes the modal through the view model stored at attach, and detach removes this
 * object's listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using Jalbelio.Modals;

namespace Jalbelio.SinglePlayer
{
	public class ScoreRulesMenuModal : MHMonoBehaviour, IModalEventListener
	{
		private ModalViewModel myModalView;

		public Text bonus_card;
		public Text penalty_card;
		public Text bonus_time;
		public Text explain_time;
		public Text bonus_noundo;
		public Text bonus_nowrong;

		void Start () 
		{
		    base.Start ();

			// The format "+#;-#;0" signs non-zero values, so 50 shows as "+50", -20 as "-20" and 0
			// as "0".
			bonus_card.text 	= GetMHModule<SingleScoreMHModule> ().fundation_multiplier.AsInt.ToString ("+#;-#;0");
			penalty_card.text 	=  GetMHModule<SingleScoreMHModule> ().from_foundation_penalty.AsInt.ToString ("+#;-#;0");
			bonus_time.text 	= GetMHModule<SingleScoreMHModule> ().second_bonus_timer.AsInt.ToString ("+#;-#;0");
			bonus_noundo.text 	= GetMHModule<SingleScoreMHModule> ().no_undo_bonus.AsInt.ToString ("+#;-#;0");
			bonus_nowrong.text 	= GetMHModule<SingleScoreMHModule> ().no_wrong_bonus.AsInt.ToString ("+#;-#;0");

			// The key comes from the label's MHTextLocalization. The "min" value is the bonus
			// timer in whole minutes by integer division, so 150 seconds gives "2".
			explain_time.text = Language.Get(
				explain_time.gameObject.GetComponent<MHTextLocalization>().localizationKey,
				new Dictionary<string, string>{ 
					{"min", (GetMHModule<SingleScoreMHModule> ().max_seconds_timer_for_bonus.AsInt / 60).ToString() }
			});
		}

		#region IModalEventListener implementation

		public void AtModalAttach (ModalChannel.AtModalAttach e)
		{
			myModalView = e.modalViewModel;
		}

		public void AtModalShow (ModalChannel.AtModalShow e)
		{
		}

		public void AtModalClickOverlay (ModalChannel.AtModalClickOverlay e)
		{
		}

		public void AtModalClickClose (ModalChannel.AtModalTouchClose e)
		{
			// Relies on AtModalAttach having stored the view model first.
			myModalView.Finish();
		}

		public void AtModalHide (ModalChannel.AtModalHide e)
		{
		}

		public void AtModalDetach (ModalChannel.AtModalDetach e)
		{
			EventBus.Instance.RemoveAllListeners(this);
		}

		public void AtModalEnter(ModalChannel.AtModalEnter e){}
		public void AtModalExit(ModalChannel.AtModalExit e){}

		public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) {}
		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) {}

		#endregion
	}
}
