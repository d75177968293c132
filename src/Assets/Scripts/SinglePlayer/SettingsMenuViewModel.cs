/*
 * Wires the single-player settings menu. In Start, the statistics and score-rules buttons each
 * publish a navigation Open request for their screen as a modal, and the auto-win toggle is seeded
 * from the stored user profile setting. When the toggle changes, an AutoWin event is published
 * before the stored setting is written, so listeners receive the event while the old value is
 * still stored.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.SinglePlayer;


namespace Jalbelio.SinglePlayer {

public class SettingsMenuViewModel : MHMonoBehaviour {



	public UnityEngine.UI.Button statisticsButton;
	public UnityEngine.UI.Button scoreRulesButton;
	public Jalbelio.UI.DraggableToggle autoWinToggle;

	void Start () {
		base.Start();
		this.statisticsButton.onClick.AddListener(this.OpenStatisticsModal);
		this.scoreRulesButton.onClick.AddListener(this.OpenScoreRulesModal);

		// Auto Win
		this.autoWinToggle.SetValue(AlraVex.UserProfileSettings.AutoWinSetting);
		this.autoWinToggle.onValueChanged.AddListener( delegate(bool newValue) {
			// A value equal to the stored setting does nothing, so only real changes are published
			// and saved.
			if (newValue != AlraVex.UserProfileSettings.AutoWinSetting) {
				EventBus.Instance.Publish(new AlraVex.UserProfileSettingsChannel.AutoWin(newValue));
				AlraVex.UserProfileSettings.AutoWinSetting = newValue;  
			}

		});

	}

	void OpenStatisticsModal () {
		this.eventBus.Publish( new Jalbelio.Navigation.NavigationChannel.Open (new SinglePlayerNavigationChannel.StatisticsScreen (Jalbelio.Navigation.Manager.ScreenType.Modal) ) );
	}

	void OpenScoreRulesModal () {
		this.eventBus.Publish( new Jalbelio.Navigation.NavigationChannel.Open (new SinglePlayerNavigationChannel.ScoreRulesScreen (Jalbelio.Navigation.Manager.ScreenType.Modal) ) );
	}
}

} // end of Jalbelio.*
