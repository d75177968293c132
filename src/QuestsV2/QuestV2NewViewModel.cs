/*
 * Quest card for a newly accepted quest. It fires child animations with the "START" trigger on
 * request, and fires "STOP" just before it returns itself to the pool.
 */
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.QuestsV2
{
	public class QuestV2NewViewModel : QuestV2ViewModel
	{
		void Start()
		{
			base.Start();
		}

		public override void Init(QuestModel model, Sprite backgroundSprite)
		{
			base.Init(model, backgroundSprite);
		}

		public override void StartAnimations()
		{
			AnimationHelper.StartAllAnimationsInChildren(gameObject, "START");
		}

		public override void ReleaseObject()
		{
			AnimationHelper.StartAllAnimationsInChildren(gameObject, "STOP");
			base.ReleaseObject();
		}
	}
}
