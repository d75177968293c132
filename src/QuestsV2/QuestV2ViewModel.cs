/*
 * Base quest card taken from the pool. Init copies the title, objective and reward value from the
 * quest model, sets the background sprite and keeps the model so the card can later be matched by
 * id. The animation and loading hooks do nothing here, and ReleaseObject hands the GameObject back
 * to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;

namespace Jalbelio.QuestsV2
{
	public class QuestV2ViewModel : MHMonoBehaviour, IPoolRelease
	{
		public Text questTitle;
		public Text questObjective;
		public Text rewardQuantity;
		public Image background;
		public Image rewardIcon;

		protected QuestModel questModel;

		void Start()
		{
			base.Start();
		}

		public virtual void Init(QuestModel model, Sprite backgroundSprite)
		{
			questModel = model;
			questTitle.text = questModel.title;
			questObjective.text = questModel.objective;
			rewardQuantity.text = questModel.rewardValue.ToString();
			background.sprite = backgroundSprite;
		}

		public QuestModel GetQuestModel()
		{
			return questModel;
		}

		public virtual void StartAnimations(){ }

		public virtual void SetLoadingAnimation(bool isEnabled){ }

		public virtual void ReleaseObject()
		{
			PoolManager.ReleaseObject(gameObject);
		}
	}
}
