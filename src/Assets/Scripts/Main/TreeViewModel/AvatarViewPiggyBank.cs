using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
	/// <summary>
	/// The piggy bank badge on a tree avatar: when the local player wins a round, it shows the piggy bank reward of that round.
	/// </summary>
	public class AvatarViewPiggyBank : MHMonoBehaviour
	{
		public GameObject piggyBankGO;

		public Text rewardText;

		public int shownReward { get; private set; }

		public void SetPiggyBank(bool show, Player player, int round)
		{
			PiggyBankMHModule module = GetMHModule<PiggyBankMHModule>();
			// Reset first, so every path that shows no reward leaves shownReward at 0.
			shownReward = 0;
			if (show && player != null && player.isLocalPlayer && module != null && module.enabled.AsBool)
			{
				shownReward = module.GerRewardForRoundVictory(round);
			}

			// A reward of 0 or less hides the badge, even for the local winner.
			bool visible = shownReward > 0;
			if (piggyBankGO != null)
			{
				piggyBankGO.SetActive(visible);
			}
			if (rewardText != null)
			{
				// For example, a reward of 30 shows "+30".
				rewardText.text = visible ? "+" + shownReward : string.Empty;
			}
		}
	}
}
