/*
 * Statistics modal that fills its text labels from the stats manager. When it is shown, it
 * displays the close button and registers for the sticky StatsManager provider. Each provided
 * instance's labelled values are written into child Text components found by label name. A close
 * tap finishes the modal, and detach removes every event-bus listener this object added, including
 * the provider request.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace Jalbelio.SinglePlayer {
public class StatisticsMenuModal : MHMonoBehaviour, IModalEventListener {

	private ModalViewModel myModalView;

	/// <summary>
	/// Use this for initialization, called after all Awake functions.
	/// </summary>
	void Start () {
		base.Start();
	}

	public void AtModalAttach(ModalChannel.AtModalAttach e) {
		// This reference must be set before AtModalShow and AtModalClickClose, which both use it.
		myModalView = e.modalViewModel;
	}
	public void AtModalShow(ModalChannel.AtModalShow e) {
		this.myModalView.ShowCloseButton();
		this.LoadData();
	}
	public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) {

	}
	public void AtModalClickClose(ModalChannel.AtModalTouchClose e) {
		this.myModalView.Finish();
	}
	public void AtModalHide(ModalChannel.AtModalHide e) {

	}
	public void AtModalDetach(ModalChannel.AtModalDetach e) {
		EventBus.Instance.RemoveAllListeners(this);
	}
	public void AtModalEnter(ModalChannel.AtModalEnter e) {

	}
	public void AtModalExit(ModalChannel.AtModalExit e) {

	}
	public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) {

	}
	public void AtModalOutAnimationFinished (ModalChannel.AtModalOutAnimationFinished e) {

	}

	// Data Handling

	private void LoadData() {
		// The handler runs for each instance the provider hands over, so the labels are refreshed
		// whenever a stats manager is delivered.
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>> (this, delegate (StickyChannel.ProviderRequestAsync<StatsManager> e) {
			this.ShowData(e.instance);
		});
	}

	private void ShowData(StatsManager statsManager) {
		foreach (StatsManager.StatValueWithLabel statValWithLabel in statsManager.GetDataDictionary()) {
			// Children are looked up by the stat label, such as GamesWon, and labels with no
			// matching child or no Text component are skipped.
			Transform textAnchor = transform.FindChild(statValWithLabel.label);
			if (textAnchor != null) {
				Text text = textAnchor.GetComponent<Text>();
				if (text != null) {
					// best time and best score are only displayed if player actually won at least once
					if (statValWithLabel.canBeBlank && statValWithLabel.value == statValWithLabel.defaultValue) {
						text.text = "-";
					} else if (statValWithLabel.isTime) {
						// Time values are formatted as a clock, so 125 seconds shows as 02:05.
						text.text = SinglePlayerStatsManager.SecondsToNiceTime (statValWithLabel.value);
					} else {
						text.text = statValWithLabel.value.ToString();
					}
				}
			}
		}
	}

}

} // end of Jalbelio.*
