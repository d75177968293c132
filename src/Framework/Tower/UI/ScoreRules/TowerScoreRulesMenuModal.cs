/*
 * Tower scoring-rules modal. Start fills two labels with localized text whose placeholders come
 * from TowerScoreMHModule. The close button finishes the modal through the view model stored at
 * attach, and detach removes this object's listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace Jalbelio.Tower
{
	public class TowerScoreRulesMenuModal : MHMonoBehaviour, IModalEventListener
	{
		private ModalViewModel myModalView;

		public Text sendToFoundation;
		public Text multiplier;

		void Start ()
		{
			base.Start ();
		
			TowerScoreMHModule tsmhModule = GetMHModule<TowerScoreMHModule>();

			Dictionary<string, string> keyParams;
			string localizationKey;

			// Each label's key comes from its MHTextLocalization, and "points" is filled with the
			// foundation base score.
			keyParams = new Dictionary<string, string>{ { "points", string.Empty } };
			keyParams ["points"] = tsmhModule.fundation_base_score.AsString;
			localizationKey = sendToFoundation.GetComponent<MHTextLocalization>().localizationKey;
			sendToFoundation.text = Language.Get(localizationKey, keyParams);

			// The same dictionary is reused, so the multiplier text receives both "points" and
			// "multiplier".
			keyParams ["multiplier"] = tsmhModule.rounds_multiplier.AsString;
			localizationKey = multiplier.GetComponent<MHTextLocalization>().localizationKey;
			multiplier.text = Language.Get(localizationKey, keyParams);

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
