/*
 * Drives the tower leaderboard modal, switching among a three-row layout (Elements), a four-row
 * layout (ElementsTopFour), a no-wins panel with a first-place row, and a no-data panel. Init
 * finds those children, wires animation callbacks and requests the leaderboard manager into ldb.
 * AutoUpdate picks the layout by whether the user ranks in the top four. It maps that container's
 * slots by target order, then PrearrangeSlotsPosition places each row at its before-animation
 * position. TriggerSlotDragAnimation plays the moves, and when slot animations finish
 * ResetRankUpdatedDifferences copies final values into before values so the same change does not
 * animate again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Jalbelio;
using Jalbelio.Utils;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using AlraVex;

namespace Jalbelio.Leaderboard
{
	/// <summary>
	/// View model for leaderboard modal
	/// </summary>
	public class TowerLeaderboardRanksViewModel : LeaderboardRanksViewModel
	{
        /// <summary>
        /// First-place row container under ErrorNoWins, shown when the user has no place in the
        /// leaderboard.
        /// </summary>
        protected GameObject noDataFirstPlace;
        protected GameObject elementsTopFour;
        /// <summary>
        /// When true, AutoUpdate starts the slot animation itself if a rank-up animation is
        /// pending; otherwise a caller has to trigger it.
        /// </summary>
        public bool autoPlayAnimation = false;

        public override void Init()
        {
			
			elements = transform.Find("Elements").gameObject;
            elementsTopFour = transform.Find("ElementsTopFour").gameObject;
			errorNoWins = transform.Find("ErrorNoWins").gameObject;
			errorNoData = transform.Find("ErrorNoData").gameObject;
			highlightObject = elements.transform.Find("Highlight").gameObject;
			noDataFirstPlace = errorNoWins.transform.Find("FirstPosition").gameObject;

            // Only the first callbacks component found, inactive ones included, is wired; at least
            // one must exist or indexing [0] throws.
            var callbacks = GetComponentsInChildren<LeaderboardAnimationsCallbacks>(true);
            callbacks[0].AtEnterAnimationFinished.AddListener(() => { AtEnterAnimationFinished.Invoke();  });
            callbacks[0].AtExitAnimationFinished.AddListener(() => { AtExitAnimationFinished.Invoke(); });

            // Runs the reset after every slot animation, so a later redraw shows final values
            // without movement.
            AtSlotAnimationsFinished.AddListener(() => { ResetRankUpdatedDifferences(); });
            animator = elements.GetComponent<Animator>();

            // The null check right after only passes if the provider answered during AddListener;
            // otherwise the no-data panel is shown.
            EventBus.Instance.AddListener<ProviderRequestAsync<LeaderboardBase>>(this, AtLeaderboardManager);
            if (ldb == null)
            {
                Logger.Error("LDB noone responded to provider LeaderboardBase");
                ShowErrorNoData();
            }
        }

        /// <summary>
        /// Both dictionaries are keyed by each slot's target order, so a later slot with the same
        /// order replaces an earlier one. The stored positions are where PrearrangeSingleSlot
        /// places rows before animating.
        /// </summary>
        void LoadStartingPositions(GameObject container)
        {
            var slots = container.GetComponentsInChildren<LeaderboardRankRowViewModel>(true);

            foreach (var slot in slots)
            {
                slotsByOrderAfterAnim[slot.orderInModalAfterAnim] = slot;
                slotsOriginalLocalPositions[slot.orderInModalAfterAnim] = slot.GetContainer().localPosition;
            }
		}

        /// <summary>
        /// Each base show method also hides the four-row layout; ShowElementsTopFour is the only
        /// one that turns it on.
        /// </summary>
        public override void ShowErrorNoData()
        {
            base.ShowErrorNoData();
            elementsTopFour.SetActive(false);
        }

        public override void ShowErrorNoWins()
        {
            base.ShowErrorNoWins();
            elementsTopFour.SetActive(false);
        }

        public override void ShowElements()
        {
            base.ShowElements();
            elementsTopFour.SetActive(false);
        }

        /// <summary>
        /// Activates the four-row layout and deactivates every other panel, the mirror of the three
        /// overrides above.
        /// </summary>
        void ShowElementsTopFour()
        {
            elementsTopFour.SetActive(true);
            elements.SetActive(false);
            errorNoWins.SetActive(false);
            errorNoData.SetActive(false);
        }

        protected override void PrearrangeSlotsPosition()
        {
            // The cast expects the leaderboard to hold TowerLeaderboardRanksServerData for the
            // current type.
            TowerLeaderboardRanksServerData serverDataLocal = (TowerLeaderboardRanksServerData)ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
            
		
			List<LeaderboardRanksRow> ranksCalculatedToDisplay;
            // True when the user ranks 4th or better; the four-row list is then used and no
            // separate first-place slot is filled.
            bool isTopThreePlayer = serverDataLocal.UserIsInTopFour();
			if (!isTopThreePlayer)
			{
                ranksCalculatedToDisplay = serverDataLocal.modalRanks3;
			}
			else
			{
                ranksCalculatedToDisplay = serverDataLocal.modalRanks4;
			}


			// Every mapped slot is hidden first; only slots that receive a row are shown again by
			// PrearrangeSingleSlot.
			foreach (var slotView in slotsByOrderAfterAnim.Values){
				slotView.SetVisibility(false); 
			}

			//See if animation needed
			bool animationNeeded = false;

			//Rearrange ranks based on rank calculation
			defaultAvatarIndexesNotUsed.Clear();
			
            if (!isTopThreePlayer)
            {
				// Outside the top four, first place goes into the slot keyed -1 at that slot's own
				// position, so the three-row container must provide a slot with order -1.
				PrearrangeSingleSlot(serverDataLocal.leaderboardFirstPlace, slotsByOrderAfterAnim[-1], -1);
            }

			foreach (var row in ranksCalculatedToDisplay)
			{
				// The slot is chosen by target order but placed at the position of the before
				// order. Example: a row moving from order 3 to 2 sits in slot 2 starting at slot
				// 3's spot, and the animation slides it up.
				PrearrangeSingleSlot(row, slotsByOrderAfterAnim[row.orderInModalAfterAnim], row.orderInModalBeforeAnim);

				if (row.isUser) {
					userRow = row;
					// The user's visible rank is set back to the old rank only when a rank-up
					// animation will play and an old rank exists, so the shown number can count
					// from old to new.
					if (HasInAnimationForRankUp() && HasRankUpAnimation() && userRow.HasOldRank()) {
						userRow.visibleRankBeforeAnim = userRow.oldRank;
					}

				}
				//Check if animation needed
				animationNeeded = animationNeeded || (row.orderInModalBeforeAnim != row.orderInModalAfterAnim);
				Logger.Info($"Leaderboard ranks [{row.orderInModalAfterAnim}] {row.rank.ToString()} {row.points.ToString()} points {(row.name == null ? "null" : row.name )}{(row.isUser ? " ME " : String.Empty)}");
			}
		}

        void PrearrangeSingleSlot(LeaderboardRanksRow row, LeaderboardRankRowViewModel rowView, int order)
        {
            var rectTransform = rowView.GetContainer().gameObject.GetComponent<RectTransform>();


			if (!row.isUser)
            {
                // Each opponent's dummy player takes an index from GetUniqueDefaultAvatar; the
                // unused-index list is cleared once per prearrange call, before the loop.
                row.GetDummyPlayer().defaultPictureAvatarIndex = GetUniqueDefaultAvatar();
            }
			rowView.AttachModel(row);

			// order must already be a key of slotsOriginalLocalPositions, filled by
			// LoadStartingPositions.
			rectTransform.localPosition = slotsOriginalLocalPositions[order];
			rowView.SetVisibility(true);

            if (rowView.pointsNumber != null)
            {
                Logger.Info("Leaderboard ranks in view " + rowView.pointsNumber.text + " activeInHierarchy " + rowView.pointsNumber.gameObject.activeInHierarchy);
            }
            


		}

		protected override void AutoUpdate()
		{
            if(ldb == null)
            {
                return;
            }
			// No ranks shows the no-data panel; ranks without the user show the no-wins panel,
			// with the first-place row only when one exists.
			if (ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()))
			{
                TowerLeaderboardRanksServerData serverDataLocal = (TowerLeaderboardRanksServerData)ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
                if (serverDataLocal.UserIsInLeaderboard())
				{
                    if (serverDataLocal.UserIsInTopFour())
                    {
                        // Positions are loaded from the chosen container first, because
                        // prearranging looks slots up by order in the dictionaries this fills.
                        LoadStartingPositions(elementsTopFour);
                        PrearrangeSlotsPosition();
                        ShowElementsTopFour();
                    }
                    else
                    {
                        
                        LoadStartingPositions(elements);
                        PrearrangeSlotsPosition();
                        ShowElements();
                    }

					if (HasRankUpAnimation() && autoPlayAnimation) {
						TriggerSlotDragAnimation();
					}
                    
				}
                else
                {
                    LeaderboardRankRowViewModel firstRow = noDataFirstPlace.GetComponentInChildren<TowerLeaderboardRankRowViewModel>(true);
                    if (serverDataLocal.leaderboardFirstPlace != null)
                    {
                        firstRow.AttachModel(serverDataLocal.leaderboardFirstPlace);
                        firstRow.gameObject.SetActive(true);
                    }
                    else
                    {
                        firstRow.gameObject.SetActive(false);
                    }
                    ShowErrorNoWins();
                }

				
			}
			else
			{
				ShowErrorNoData();
			}
		}

		/// <summary>
		/// Runs SwipeAnimationFinished before any other check, even when there is no data.
		/// </summary>
		public override void TriggerSlotDragAnimation() {
            
            SwipeAnimationFinished();

            if (ldb == null || !ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()))
            {
                 // With no data the finished event still fires, so its listeners, including the
                 // reset, are not left waiting.
                 AtSlotAnimationsFinished.Invoke();
                return;
            }

            TowerLeaderboardRanksServerData serverDataLocal = (TowerLeaderboardRanksServerData)ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());

            // Uses the same top-four test and list choice as PrearrangeSlotsPosition, so the
            // animated rows match the placed ones.
            if (serverDataLocal.UserIsInTopFour())
            {
                TriggerSlotDragAnimationForRows(serverDataLocal.modalRanks4);
            }
            else
            {
                TriggerSlotDragAnimationForRows(serverDataLocal.modalRanks3);
            }
		}

        /// <summary>
        /// Deletes diferrences to make it available for another time
        /// </summary>
		public void ResetRankUpdatedDifferences()
		{
            // Does nothing without ranks for the current type.
            if (ldb == null || !ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType())) return;
            TowerLeaderboardRanksServerData serverDataLocal = (TowerLeaderboardRanksServerData)ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());

            // Example: a row moved from rank 5 to 3 ends with both ranks 3 and equal orders, so
            // the row view's next UpdateWithRow takes its final-value branch. A row object held in
            // several lists simply gets the same assignment again.
            foreach (var row in serverDataLocal.serverRanks)
			{
				row.visibleRankBeforeAnim = row.visibleRankAfterAnim;
				row.visiblePointsBeforeAnim = row.visiblePointsAfterAnim;
				row.orderInModalBeforeAnim = row.orderInModalAfterAnim;
            }
            

            foreach (var row in serverDataLocal.modalRanks3)
            {
                row.visibleRankBeforeAnim = row.visibleRankAfterAnim;
                row.visiblePointsBeforeAnim = row.visiblePointsAfterAnim;
                row.orderInModalBeforeAnim = row.orderInModalAfterAnim;
            }

            foreach (var row in serverDataLocal.modalRanks4)
            {
                row.visibleRankBeforeAnim = row.visibleRankAfterAnim;
                row.visiblePointsBeforeAnim = row.visiblePointsAfterAnim;
                row.orderInModalBeforeAnim = row.orderInModalAfterAnim;
            }

            

			
		}


	}
}
