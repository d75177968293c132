/*
 * Quest card for an open quest, with progress shown as "progress / required", e.g. "3 / 5". The
 * loading animation and the progress holder are always shown one at a time, and Init starts with
 * progress visible.
 */
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.QuestsV2
{
	public class QuestV2OpenViewModel : QuestV2ViewModel
	{
		public GameObject loadingAnimation;
		public GameObject progressHolder;
		public Text progress;

		void Start()
		{
			base.Start();
		}

		public override void Init(QuestModel model, Sprite backgroundSprite)
		{
			base.Init(model, backgroundSprite);
			progress.text = questModel.progress.ToString() + " / " + questModel.requiredValue.ToString();
			SetLoadingAnimation(false);
		}

		public override void SetLoadingAnimation(bool isEnabled)
		{
			base.SetLoadingAnimation(isEnabled);
			loadingAnimation.SetActive(isEnabled);
			progressHolder.SetActive(!isEnabled);
		}
	}
}
