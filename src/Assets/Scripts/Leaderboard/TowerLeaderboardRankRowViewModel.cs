/*
 * Renders one tower leaderboard row: rank, score, reward multiplier, player name, a crown for
 * first place, a background sprite and an avatar. Init asks the event bus to attach an avatar
 * prefab into a slot under this object and keeps its BaseAvatarView, which UpdateWithRow then
 * uses, so that callback must have run before a row is drawn. UpdateWithRow shows before-animation
 * values when the row is about to move in the modal and final values when it stays put.
 * UpdateWithDataAfterAnim writes the final numbers once the move has played.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Utils;
using AlraVex;

namespace Jalbelio.Leaderboard
{
	/// <summary>
	/// View model for leaderboard modal
	/// </summary>
	public class TowerLeaderboardRankRowViewModel : LeaderboardRankRowViewModel
	{

        /// <summary>
        /// playerNameText is optional: both writes to it are null-checked, while the other
        /// references are used without checks.
        /// </summary>
        public Text rankText;
        public Text scoreText;
        public Text rewardText;
        public Text playerNameText;
        public Image backgroundImage;
        /// <summary>
        /// Active only while the displayed rank is exactly 1.
        /// </summary>
        public GameObject crownHolder;

        protected override void Init()
        {
            // The callback stores the avatar component; UpdateWithRow and its user listener call
            // avatar.AttachModel, so both need this to have happened first.
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("Avatar", "Avatar", "slot_ldb_rank_avatar", (GameObject go) =>
            {
                this.avatar = go.GetComponent<BaseAvatarView>();
            }, this.gameObject, true));



        }


		/// <summary>
		/// Update visuals using the current animation cursor data.
		/// </summary>
		protected override void UpdateWithRow()
        {

            // With no row attached the labels keep whatever they showed before.
            if (myRow == null)
			{
                
                return;
			}

			
			
			// Written first with the old rank; the branch below replaces it with the final rank
			// when the row does not move.
			rankText.text = myRow.visibleRankBeforeAnim.ToString();
            if (playerNameText != null )
            {
                playerNameText.text = myRow.name;
            }
            // Example: a row going from order 2 to order 1 shows its old rank, points and reward
            // so the slide animation can reveal the new ones later; a row whose orders are equal
            // shows final values at once.
            if (myRow.orderInModalBeforeAnim != myRow.orderInModalAfterAnim)
			{
                scoreText.text = myRow.visiblePointsBeforeAnim.ToString();
                // The reward is shown as a multiplier, so an amount of 3 reads "3x".
                rewardText.text = myRow.visibleRewardAmountBeforeAnim.ToString() + "x";
                if (myRow.visibleRankBeforeAnim == 1)
                {
                    crownHolder.SetActive(true);
                }
                else
                {
                    crownHolder.SetActive(false);
                }
            }
            else
            {
                rankText.text = myRow.visibleRankAfterAnim.ToString();
                scoreText.text = myRow.visiblePointsAfterAnim.ToString();
                rewardText.text = myRow.visibleRewardAmountAfterAnim.ToString() + "x";
				if (myRow.visibleRankAfterAnim == 1)
				{
					crownHolder.SetActive(true);
				}
				else
				{
					crownHolder.SetActive(false);
				}
			}

            if (myRow.isUser)
            {
                backgroundImage.sprite = backgroundForUser;
                // For the user, avatar and first name come from the UserManager player instead of
                // the row, replacing the name set above.
                EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this, (ProviderRequestAsync<UserManager> ev) =>
                {
                    avatar.AttachModel(ev.instance.userPlayer);

                    if (playerNameText != null)
                    {
                        playerNameText.text = ev.instance.userPlayer.GetFirstName();
                    }
                });
            }
            else
            {
                backgroundImage.sprite = backgroundForOpponent;
                // Opponents get the row's dummy player as their avatar model.
                avatar.AttachModel(myRow.GetDummyPlayer());
            }

		}

        /// <summary>
        /// Sets only the final rank, score, reward and crown; name, background and avatar stay as
        /// UpdateWithRow left them.
        /// </summary>
        public override void UpdateWithDataAfterAnim()
        {
            rankText.text = myRow.visibleRankAfterAnim.ToString();
            scoreText.text = myRow.visiblePointsAfterAnim.ToString();
            rewardText.text = myRow.visibleRewardAmountAfterAnim.ToString() + "x";
            if (myRow.visibleRankAfterAnim == 1)
            {
                crownHolder.SetActive(true);
            }
            else
            {
                crownHolder.SetActive(false);
            }
        }
	}

}
