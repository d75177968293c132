/*
 * Drives a leaderboard panel of ranked rows. Once a LeaderboardBase arrives over the event bus,
 * AutoUpdate chooses between the rows view, a no-wins error and a no-data error.
 * PrearrangeSlotsPosition binds each row of the latest rank data to the slot view keyed by its
 * after-animation order, but places it at the position of its before-animation order.
 * TriggerSlotDragAnimation then uses DOTween to move each row from that start position to its
 * final slot, scaling the user's row and moving the highlight with it. Finished sequences leave
 * activeAnimations, and AtSlotAnimationsFinished fires when that list empties. Init must run
 * first, since it finds the child objects and fills the slot dictionaries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.Events;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Leaderboard;

namespace AlraVex
{
	[DisallowMultipleComponent]
	public class LeaderboardRanksViewModel : MHMonoBehaviour
	{
		protected Animator animator;
		protected GameObject elements;
		protected GameObject errorNoWins;
		protected GameObject errorNoData;
		protected GameObject highlightObject;
		protected GameObject winOnlyUIElements;
		protected GameObject swipeHint;
		protected GameObject parentForSwipeRows;
		protected bool hadSwipeAnimation = false;
        Jalbelio.Leaderboard.ILeaderboardTypes ldbTypesManager;

		/// <summary>
		/// Slot views keyed by orderInModalAfterAnim, filled in Init. Placement and animation both
		/// look rows up by this key, and a duplicate order overwrites the earlier view.
		/// </summary>
		public Dictionary<int, LeaderboardRankRowViewModel> slotsByOrderAfterAnim = new Dictionary<int, LeaderboardRankRowViewModel>();
		/// <summary>
		/// Each slot container's local position, captured in Init before any tween moves it. Rows
		/// start from and move to these positions.
		/// </summary>
		public Dictionary<int, Vector3> slotsOriginalLocalPositions = new Dictionary<int, Vector3> ();
		/// <summary>
		/// Indexed by orderInModalBeforeAnim in GetUserAvatarOriginalPosition, so with three
		/// entries an order of 3 or more is out of range.
		/// </summary>
		[SerializeField]
		public List<Vector3> slotsAvatarsFinalPositions = new List<Vector3> ()
		{
			new Vector3 (-121.4f, 566f, 0),
			new Vector3 (-121.4f, 292.8f, 0),
			new Vector3 (-121.4f, 22.2f, 0)
		};
		/// <summary>
		/// Default avatar indexes still free for non-user rows. It is cleared at the start of each
		/// PrearrangeSlotsPosition and drained by GetUniqueDefaultAvatar.
		/// </summary>
		protected List<int> defaultAvatarIndexesNotUsed = new List<int> (3);
		protected int availableNrOfAvatars = 4;
		/// <summary>
		/// Sequences still running. SlotDragAnimationFinished removes each one and fires
		/// AtSlotAnimationsFinished when the count reaches zero.
		/// </summary>
		protected List<Sequence> activeAnimations = new List<Sequence>();
		
		public UnityEvent AtSlotAnimationsFinished = new UnityEvent();
		public UnityEvent AtEnterAnimationFinished = new UnityEvent();
		public UnityEvent AtExitAnimationFinished = new UnityEvent();

		protected LeaderboardRanksRow userRow;
		protected LeaderboardRankRowViewModel userRowView;

		public LeaderboardBase ldb { get; private set; }
		
		public virtual void Init ()
		{
			elements = transform.Find ("Elements").gameObject;
			errorNoWins = transform.Find ("ErrorNoWins").gameObject;
			errorNoData = transform.Find ("ErrorNoData").gameObject;
			highlightObject = elements.transform.Find ("Highlight").gameObject;
			winOnlyUIElements = elements.transform.Find ("Win").gameObject;

			// Only the first callbacks component found is wired; its enter and exit events are
			// forwarded to this view's own events.
			var cbs = GetComponentsInChildren<LeaderboardAnimationsCallbacks>(true);
			cbs [0].AtEnterAnimationFinished.AddListener (() =>
			{
				AtEnterAnimationFinished.Invoke ();
			});
			cbs [0].AtExitAnimationFinished.AddListener (() =>
			{
				AtExitAnimationFinished.Invoke ();
			});

			// Inactive children are included, so hidden slots are registered too.
			var rowViews = GetComponentsInChildren<LeaderboardRankRowViewModel> (true);
			foreach (var rowView in rowViews)
			{
				slotsByOrderAfterAnim [rowView.orderInModalAfterAnim] = rowView;
				slotsOriginalLocalPositions [rowView.orderInModalAfterAnim] = rowView.GetContainer ().localPosition;
			}
			
			animator = elements.GetComponent<Animator> ();

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase> > (this, AtLeaderboardManager);
			// If no LeaderboardBase has been delivered by the time the listener is registered, the
			// no-data error is shown. A later delivery through AtLeaderboardManager still runs
			// AutoUpdate, which picks the screen again.
			if (ldb == null)
			{
				Logger.Error ("LDB noone responded to provider LeaderboardBase");
				ShowErrorNoData ();
			}
		}


        protected ILeaderboardTypes GetLdbTypeManager()
        {
            // A listener for the types provider is registered only while none is cached, and the
            // returned value stays null until that provider has answered.
            if (ldbTypesManager == null)
            {
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(
                    this, (StickyChannel.ProviderRequestAsync<ILeaderboardTypes> ev) =>
                    {
                        ldbTypesManager = ev.instance;
                    });
            }
            return ldbTypesManager;
        }


		public virtual void AtLeaderboardManager (StickyChannel.ProviderRequestAsync<LeaderboardBase> ev)
		{
			// Stores the instance and shows the current state, then subscribes to rank updates so
			// later changes re-run AutoUpdate.
			ldb = ev.instance;
			AutoUpdate ();
            EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, AtRankUpdate);
        }

		public virtual void ShowErrorNoData ()
		{		
			elements.SetActive (false);
			errorNoWins.SetActive (false);
			errorNoData.SetActive (true);
        }
        
		public bool IsErrorNoDataActiveOnScreen()
		{
			return errorNoData.activeInHierarchy;
		}

		public virtual void ShowErrorNoWins ()
		{
			elements.SetActive (false);
			errorNoWins.SetActive (true);
			errorNoData.SetActive (false);
        }

		public bool IsErrorNoWinsActiveOnScreen()
		{
			return errorNoWins.activeInHierarchy;
		}

		public virtual void ShowElements ()
		{
			elements.SetActive (true);
			errorNoWins.SetActive (false);
			errorNoData.SetActive (false);
        }

		/// <summary>
		/// Changes the parent for swiping rows; This is an optimisation for Tweening so that the rows can slide over slots that won't be moving
		/// </summary> 
		public void ChangeParentForRowsToSwipe (Transform frontTransform)
		{	
			// Needs userRow, which PrearrangeSlotsPosition sets. The old parent is taken from the
			// after slot and kept so SwipeAnimationFinished can put both containers back.
			var userRowViewBefore = slotsByOrderAfterAnim [userRow.orderInModalBeforeAnim];
			var userRowViewAfter = slotsByOrderAfterAnim [userRow.orderInModalAfterAnim];

			parentForSwipeRows = userRowViewAfter.GetContainer ().parent.gameObject;

			userRowViewBefore.GetContainer ().SetParent(frontTransform);
			userRowViewAfter.GetContainer ().SetParent(frontTransform);

			hadSwipeAnimation = true;
		}

		protected void SwipeAnimationFinished ()
		{
			// Nothing is restored unless ChangeParentForRowsToSwipe has run.
			if (!hadSwipeAnimation)
				return;

			var userRowViewBefore = slotsByOrderAfterAnim [userRow.orderInModalBeforeAnim];
			var userRowViewAfter = slotsByOrderAfterAnim [userRow.orderInModalAfterAnim];
			
			userRowViewBefore.GetContainer ().SetParent (parentForSwipeRows.transform);
			userRowViewAfter.GetContainer ().SetParent (parentForSwipeRows.transform);
		}

		public void SparkleMe ()
		{
			AnimationHelper.StartAllAnimationsInChildren (highlightObject, "HIGHLIGHT_RANKS_UP");
		}

		public virtual void TriggerSlotDragAnimation ()
		{
			// Containers are returned to their original parent before any tween starts. Without
			// rank data for the current type, the finished event fires at once so listeners don't
			// wait.
			SwipeAnimationFinished ();
            
			if (ldb == null || !ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()))
			{
				AtSlotAnimationsFinished.Invoke ();
				return;
			}


            LeaderboardRanksServerData latestRank = ldb.GetLatestRank(  GetLdbTypeManager().GetCurrentLeaderboardType() );
            
			TriggerSlotDragAnimationForRows (latestRank.modalRanks3);
		}

		protected void TriggerSlotDragAnimationForRows (List<LeaderboardRanksRow> ranksToAnimate)
		{
			// A moving user row waits 0.5 s, then moves over 0.35 s. Scale to 1.2 is inserted at
			// 0.5 s and back to 1 at 0.78 s, so move and scale both end at 0.85 s. A data-swap
			// callback and a 1 s hold follow. Other moving rows wait 0.5 s and then move over 0.3
			// s.
			float timeAnimBeforeRank = 0.5f;
			float timeAnimRank = 0.28f;
			float timeAnimRankBack = 0.07f;
			float timeAnimSlotSwipe = timeAnimRank + timeAnimRankBack;
			float timeAnimSlotSwipeNoScaleAnim = 0.3f;
			float timeUntilDestroy = 1f;
			
			var toScale = new Vector3 (1.2f, 1.2f);
			
			foreach (var row in ranksToAnimate)
			{
				LeaderboardRankRowViewModel rowView = slotsByOrderAfterAnim[row.orderInModalAfterAnim];
				bool isUser = row.isUser;
				
				this.Log ("LDB vm", "Animate row " + row.orderInModalBeforeAnim + " to " + row.orderInModalAfterAnim);

				// Every row gets its own sequence and is tracked in activeAnimations, even a row
				// that stays put; its empty sequence only reports through
				// SlotDragAnimationFinished.
				var seq = DOTween.Sequence ();
				if (row.orderInModalBeforeAnim != row.orderInModalAfterAnim)
				{
				    seq.AppendInterval(timeAnimBeforeRank);
					if (isUser)
					{						
						Vector3 moveToLocalPos = slotsOriginalLocalPositions [row.orderInModalAfterAnim];

						seq.AppendCallback(() => 
						                   {
							// Making the user's container the last sibling draws it above the rows
							// it slides over, while the highlight jumps straight to the
							// destination slot.
							rowView.GetContainer ().SetAsLastSibling ();
							
							if (highlightObject.gameObject != null)
							{
								 highlightObject.transform.localPosition = moveToLocalPos; 
							}
						});
						seq.Append (rowView.GetContainer ().DOLocalMove (moveToLocalPos, timeAnimSlotSwipe));
						seq.Insert (timeAnimBeforeRank, rowView.GetContainer ().DOScale (toScale, timeAnimRank));
						seq.Insert (timeAnimBeforeRank + timeAnimRank, rowView.GetContainer ().DOScale (Vector3.one, timeAnimRankBack));
						// After the move, the row switches to its after-animation data and the
						// highlight plays. Exceptions are logged so the sequence still runs to
						// completion.
						seq.AppendCallback (() => 
				        {
							try 
							{
								rowView.UpdateWithDataAfterAnim ();
								AnimationHelper.StartAllAnimationsInChildren (highlightObject, "HIGHLIGHT_RANKS_UP");
							}
							catch(Exception e)
							{
								Debug.LogError (e);
							}
						});
						// This hold keeps the sequence in activeAnimations while the highlight
						// plays, which delays AtSlotAnimationsFinished.
						seq.AppendInterval (timeUntilDestroy);
						seq.OnComplete (() =>
						{
							try 
							{
								SlotDragAnimationFinished (seq, rowView);
							}
							catch(Exception e)
							{
								Debug.LogError (e);
							}
                        });
						
					}
                    else
                    {
						seq.Append (rowView.GetContainer ().DOLocalMove (slotsOriginalLocalPositions [row.orderInModalAfterAnim], timeAnimSlotSwipeNoScaleAnim));
						seq.OnComplete (() => 
						{
							try 
							{
								SlotDragAnimationFinished (seq, rowView);
							}
							catch(Exception e)
							{
								Debug.LogError (e);
							}
						});
					}
				}
				else
				{
					seq.OnComplete (() => 
            				{ 
						SlotDragAnimationFinished (seq, rowView); 
					});
				}
				seq.Play();
				
				activeAnimations.Add (seq);
			}
		}

		public void TriggerInAnimationIfARankUp ()
		{
			if (ldb == null)
				return;

			if (HasInAnimationForRankUp ())
			{
				// With a rank-up, the RANKS_IN animations start and the enter event is left to the
				// callbacks component forwarded in Init; otherwise the enter event is raised
				// immediately.
				AnimationHelper.StartAllAnimationsInChildren (gameObject, "RANKS_IN");
			}
			else
			{
				AtEnterAnimationFinished.Invoke ();
			}
		}

		public bool HasInAnimationForRankUp ()
		{
			// Needs ldb to be set. It is true only when rank data exists and the latest data
			// reports the user in the leaderboard with a rank-up animation.
			return ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()) && ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).UserIsInLeaderboardAndHasRankUpAnimation();
		}
		
		public bool HasLastWeekData ()
		{
			if (ldb == null || !ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()))
				return false;
			
			return ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).HasLastVersionData ();
		}

		public int GetLastWeekRank ()
		{
			// No null or data checks are made, so call this only after HasLastWeekData returns
			// true.
			return ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).GetLastVersionRank ();
		}

		public int GetLastWeekTournamentsCount ()
		{
			return ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).GetLastVersionPoints ();
		}

		public bool HasRankUpAnimation ()
		{
			// True if any row in modalRanks3 changes order, whether or not it is the user's row.
			if (!ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()) )
				return false;

			foreach (var row in ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).modalRanks3)
			{
				if (row.orderInModalBeforeAnim != row.orderInModalAfterAnim) {
                    return true;
				}
			}
			return false;
		}
		
		public Vector3? GetUserAvatarOriginalPosition ()
		{
			if (userRow == null)
				return null;
			
			// Uses the before-animation order, so this is where the user's avatar starts. It is
			// null until PrearrangeSlotsPosition has found the user row.
			return slotsAvatarsFinalPositions [userRow.orderInModalBeforeAnim];
		}
		
		public void DetachListeners ()
		{
			EventBus.Instance.RemoveAllListeners (this);
			ldb = null;
			// After this, slotsByOrderAfterAnim is null, so Init must run again before any
			// placement or animation method is used.
			slotsByOrderAfterAnim = null;
		}

		public void SetUserAvatarVisibility (bool visible)
		{	
			if (userRowView == null)
			{
				Debug.LogWarning ("Cannot find userRowView SetUserAvatarVisibility");
			}
			else
			{
				// Looks for a direct child named "winner" on the user's row view.
				userRowView.transform.FindChild ("winner").gameObject.SetActive (visible);
			}
		}

		public void Release ()
		{
			// Only active row views are released, unlike Init, which also collected inactive ones.
			var rowViews = GetComponentsInChildren<LeaderboardRankRowViewModel> ();
			foreach (var rowView in rowViews)
			{
				rowView.Release ();
			}
		}

		protected virtual void PrearrangeSlotsPosition ()
		{
			var rows = ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType()).modalRanks3;
			
			// hide all slots
			foreach (var rowView in slotsByOrderAfterAnim.Values)
            {
				// All slots are hidden first, so a slot with no row in the data stays hidden.
				rowView.SetVisibility (false);
			}

			bool hasAtLeastOneSlotMoving = false;
			defaultAvatarIndexesNotUsed.Clear ();
			foreach (var row in rows) 
			{
				var rowView = slotsByOrderAfterAnim [row.orderInModalAfterAnim];
				RectTransform containerTransform = rowView.GetContainer ().gameObject.GetComponent<RectTransform>();

				if (row.isUser) 
				{
					userRow = row;
					userRowView = rowView;
					if (HasInAnimationForRankUp () && HasRankUpAnimation()
						&& userRow.HasOldRank ()) 
					{
						// When a rank-up will be animated, the user's row starts by showing the
						// old rank.
						userRow.visibleRankBeforeAnim = userRow.oldRank;
					}
				}

				if (!row.isUser)
				{
					// don't show the exact same pic for all other players (i.e. not the user)
					row.GetDummyPlayer ().defaultPictureAvatarIndex = GetUniqueDefaultAvatar ();
				}
				// A row is bound to the slot of its final order but placed at its starting order's
				// position. For example, a row going from order 2 to order 1 uses slot 1's view,
				// starts at slot 2's stored position and is tweened to slot 1's.
				rowView.AttachModel (row);
				containerTransform.localPosition = slotsOriginalLocalPositions [row.orderInModalBeforeAnim];
				rowView.SetVisibility(true);
				hasAtLeastOneSlotMoving |= (row.orderInModalBeforeAnim != row.orderInModalAfterAnim);
                
                Logger.Info("Leaderboard ranks " + row.points.ToString() + " points " + (row.name == null ? "null" : row.name));
                if ((rowView.pointsNumber != null))
                {
                    Logger.Info("Leaderboard ranks in view " + rowView.pointsNumber.text +
                   " activeInHierarchy " + rowView.pointsNumber.gameObject.activeInHierarchy);
                }

            }
			hasAtLeastOneSlotMoving = true;
			winOnlyUIElements.SetActive (hasAtLeastOneSlotMoving);
		}

		protected int GetUniqueDefaultAvatar ()
		{
			// An empty pool is refilled from the user-manager provider. The user gets a random
			// index if none is set, every other index below availableNrOfAvatars is added, and the
			// list is shuffled. With 4 avatars and the user at 2, the pool becomes a shuffle of 0,
			// 1 and 3.
			if (defaultAvatarIndexesNotUsed.Count == 0)
			{
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(
                    this, (StickyChannel.ProviderRequestAsync<UserManager> ev) => 
                    {
                        if (ev.instance.userPlayer.defaultPictureAvatarIndex < 0)
                        {
						    ev.instance.userPlayer.defaultPictureAvatarIndex = UnityEngine.Random.Range (0, availableNrOfAvatars);
					    }
					    for (int i = 0; i < availableNrOfAvatars; ++i)
					    {
						    if (ev.instance.userPlayer.defaultPictureAvatarIndex != i)
							    defaultAvatarIndexesNotUsed.Add (i);
					    }
					    var shuffler = new Shuffler<int> ();
					    shuffler.ShuffleList (defaultAvatarIndexesNotUsed, UnityEngine.Random.Range (0, 1000000));
				    });
            }
            
			
			// The first index is taken and removed, so the next row gets a different one.
			int defaultAvatarIndex = defaultAvatarIndexesNotUsed [0];
			defaultAvatarIndexesNotUsed.RemoveAt (0);
			
			return defaultAvatarIndex;
		}
		
		protected void SlotDragAnimationFinished (Sequence seq, LeaderboardRankRowViewModel rowView)
		{
			try 
			{
				// Each finished row switches to its after-animation data before its sequence is
				// dropped from the list.
				rowView.UpdateWithDataAfterAnim ();
				activeAnimations.Remove (seq);
				if (activeAnimations.Count == 0)
				{
					AtSlotAnimationsFinished.Invoke ();
				}
			}
			catch(Exception e)
			{
				Debug.LogError (e);
			}
		}

		protected void AtRankUpdate (LeaderboardChannel.RankUpdate ev)
		{
			// Rank updates re-run the same screen choice as the first delivery.
			AutoUpdate ();
		}
		
		protected virtual void AutoUpdate ()
		{
			if (ldb == null)
				return;
            LeaderboardRanksServerData latestRank;
			// No data for the current type shows the no-data error. Data without the user shows
			// the no-wins error. Otherwise the slots are arranged and the rows are shown.
			if (ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()))
			{
                latestRank = ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
                if (latestRank.UserIsInLeaderboard ())
				{
					PrearrangeSlotsPosition ();
					ShowElements ();
				}
				else
				{
					ShowErrorNoWins ();
				}
			}
			else
			{
				ShowErrorNoData ();
			}
		}
	}
}
