namespace AlraVex
{
	using System.Collections.Generic;
	using Jalbelio.Base;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// View for one CardPileModel. It keeps one CardViewModel per card in model order and delegates
	/// layout to a replaceable behaviour.
	/// </summary>
	[ExecuteInEditMode]
	public class CardPileViewModel : MHMonoBehaviour, IPoolRelease
	{
		[SerializeField]
		private CardPileModel pileModel;
		[SerializeField]
		private GameObject ui_highlight;
		private ICardPileViewBehaviour viewBehaviour;
		public bool _movingPileReserved;
		public bool canArrangeCards = false;

		private DrawTouchInput drawFunction;

		protected Transform _container;
		/// <summary>
		/// Resolved on first access to a child named "Container", or to this transform if there is
		/// none, and then cached.
		/// </summary>
		public Transform container
		{
			get
			{
				if ( _container != null ) return _container;
				//try to find a container component in children
				_container = transform.FindChild( "Container" );
				if ( _container != null )
				{
					return _container;
				}
				//if no container, set it to transform
				_container = transform;
				return _container;
			}
		}

		/// <summary>
		/// The previous behaviour is reset before it is replaced.
		/// </summary>
		public void SetNewBehaviour( ICardPileViewBehaviour beh )
		{
			if ( viewBehaviour != null )
			{
				viewBehaviour.Reset();
				viewBehaviour = null;
			}
			viewBehaviour = beh;
		}

		public void SetNewBehaviourDynamic( float maxHeightForTableau, bool firstCardMoreSpace = true )
		{
			SetNewBehaviour( new CardPileViewBehaviourPileDynamic( cardViews, this, maxHeightForTableau, firstCardMoreSpace ) );
		}


		/// <summary>
		/// Tableau and Moving piles get the pile layout, and every other type gets the deck layout.
		/// A CanvasGroup must be on the same object, since its blocksRaycasts is set
		/// unconditionally.
		/// </summary>
		public void AttachModel( CardPileModel model )
		{
			pileModel = model;
			switch ( model.pileType )
			{
				case CardPileType.Tableau:
				case CardPileType.Moving:
					viewBehaviour = new CardPileViewBehaviourPile( cardViews, this );
					break;

				default:
					viewBehaviour = new CardPileViewBehaviourDeck( cardViews, this );
					break;
			}

			if ( canArrangeCards ) viewBehaviour.ArrangeCardViews();
			AddEventListeners();
			gameObject.name = pileModel.pileType.ToString();

			drawFunction = GetComponent<DrawTouchInput>();
			var cg = GetComponent<CanvasGroup>();
			if ( drawFunction != null )
			{
				drawFunction.enabled = pileModel.pileType == CardPileType.Deck_Draw || pileModel.pileType == CardPileType.Tableau
					|| (pileModel.pileType == CardPileType.Foundation);
			}
			// A Moving pile does not block raycasts, so pointer input passes through to the piles
			// below it.
			cg.blocksRaycasts = pileModel.pileType != CardPileType.Moving;

			if ( pileModel.pileType == CardPileType.Foundation || (pileModel.pileType == CardPileType.Tableau) )
			{
				// The letter hint is looked up as a sibling named "LetterText" under the parent.
				var pileHint = transform.parent.FindChild( "LetterText" );
				if ( pileHint != null ) letterText = pileHint.GetComponent<Text>();
				UpdateBaseText();
			}
		}

		public CardPileModel GetModel()
		{
			return pileModel;
		}

		public int GetCardViewCount()
		{
			return cardViews.Count;
		}

		/// <summary>
		/// Returns the position where a new card added would sit on the pile
		/// </summary>
		/// <returns>The next visible card position.</returns>
		public Vector3 GetNextVisibleCardPosition()
		{
			if ( viewBehaviour == null )
			{
				Debug.LogError( "CVM no behaviour" + pileModel.ToString() );
			}
			return transform.TransformPoint( viewBehaviour.GetNextVisibleCardLocalPosition() );
		}

		#region Get Cards Stuff
		public List<Card> GetCardsAfterCardView( CardViewModel view )
		{
			var card = view.GetCard();
			// Non-interactable cards yield nothing, except on the Deck_Draw pile.
			if ( !card.IsInteractable && pileModel.pileType != CardPileType.Deck_Draw ) return new List<Card>();
			return pileModel.GetVisibleCardsAfter( card );
		}

		private List<CardViewModel> cardViews = new List<CardViewModel>();


		public CardViewModel GetFirstCardView()
		{
			if ( cardViews.Count == 0 ) return null;
			return cardViews[0];
		}

		public CardViewModel GetLastCardView()
		{
			if ( cardViews.Count == 0 ) return null;
			return cardViews[cardViews.Count-1];
		}

		public List<CardViewModel> GetAllCardViews()
		{
			// Returns a copy, unlike GetCardViews, which returns the live list.
			return new List<CardViewModel>( cardViews );
		}

		/// <summary>
		/// Filters by IsInteractable, not by which face is up.
		/// </summary>
		public List<CardViewModel> GetVisibleCardViews()
		{
			List<CardViewModel> visibleCards = new List<CardViewModel>();
			foreach ( var card in cardViews )
			{
				if ( card.GetCard().IsInteractable )
				{
					visibleCards.Add( card );
				}
			}
			return visibleCards;
		}
		#endregion Get Cards Stuff

		public void AddCardView( CardViewModel view )
		{
			view.gameObject.transform.SetParent( container, false );

			//insert in the perfect indexSibling
			int insertAt = pileModel.cards.IndexOf( view.GetCard() );
			// Inserting at the model index keeps views in model order even when they arrive out of
			// order. A card missing from the model, or whose index lies past the current view
			// count, is appended. The sibling index is set to match, so draw order follows.
			if ( insertAt >= 0 && insertAt < cardViews.Count )
			{
				cardViews.Insert( insertAt, view );
				view.transform.SetSiblingIndex( insertAt );
			}
			else
			{
				cardViews.Add( view );
			}
			UpdateBaseText();
			UpdateDrawFunction();
			ArrangeCardViews();

			//subscribe to events on model
			view.GetCard().myBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdateForView<CardFace>>( this, AtCardFaceChanged );
		}

		public void AddCardViews( List<CardViewModel> views )
		{
			for ( int i = 0; i < views.Count; i++ )
			{
				CardViewModel view = views[i];

				view.gameObject.transform.SetParent( container, false );

				//insert in the perfect indexSibling
				int insertAt = pileModel.cards.IndexOf( view.GetCard() );
				if ( insertAt >= 0 && insertAt < cardViews.Count )
				{
					cardViews.Insert( insertAt, view );
					view.transform.SetSiblingIndex( insertAt );
				}
				else
				{
					cardViews.Add( view );
				}

				view.GetCard().myBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdateForView<CardFace>>( this, AtCardFaceChanged );

				// Cards placed on discard or foundation are turned face up without animation here.
				// AddCardView does not do this.
				if ( GetModel().pileType == CardPileType.Deck_Discard || GetModel().pileType == CardPileType.Foundation )
				{
					view.GetCard().TurnFaceUp( false );
				}
			}

			UpdateBaseText();
			UpdateDrawFunction();
			ArrangeCardViews();
			return;
		}

		public void RemoveCardView( CardViewModel view )
		{
			cardViews.Remove( view );
			// RemoveAllListeners(this) drops every subscription this view holds on that card's
			// bus.
			view.GetCard().myBus.RemoveAllListeners( this );

			//asta face GetCardsAfter sa nu marsaluiasca pile
			if ( !( viewBehaviour is CardPileViewBehaviourDeck ) )
			{
				ArrangeCardViews();
			}

			UpdateBaseText();
			UpdateDrawFunction();
		}

		/// <summary>
		/// Empty Tableau and Foundation piles take clicks for hints. Once they hold cards, the
		/// input is disabled and its hint withdrawn. Other pile types are left unchanged.
		/// </summary>
		public void UpdateDrawFunction()
		{
			if ( cardViews.Count > 0 )
			{
				if ( drawFunction != null )
				{
					if ( pileModel.pileType == CardPileType.Tableau || pileModel.pileType == CardPileType.Foundation )
					{
						drawFunction.enabled = false;
						drawFunction.RemoveCardHint();

					}
				}
			}
			else
			{
				if ( drawFunction != null )
				{
					if ( pileModel.pileType == CardPileType.Tableau || pileModel.pileType == CardPileType.Foundation )
					{
						drawFunction.enabled = true;
					}
				}
			}
		}

		public void RemoveCardViews( List<CardViewModel> views )
		{
			for ( int i = 0; i < views.Count; i++ )
			{
				cardViews.Remove( views[i] );
				views[i].GetCard().myBus.RemoveAllListeners( this );
			}

			UpdateBaseText();
			UpdateDrawFunction();
			//asta face GetCardsAfter sa nu marsaluiasca pile
			if ( !( viewBehaviour is CardPileViewBehaviourDeck ) )
			{
				ArrangeCardViews();
			}
		}


		/// <summary>
		/// atCardFaceChanged aranjeaza playing field din nou dupa fiecare schimbare de fata a cartii (doar pentru Tableau).
		/// Apelata de fiecare data cand cartea si-a schimbat fata (card.IsFaceDown() si combinatii)
		/// </summary>
		/// <param name="e">E.</param>
		public void AtCardFaceChanged( Jalbelio.Events.PrivateChannel.PropertyUpdate<CardFace> e )
		{
			if (pileModel.pileType != CardPileType.Tableau)
			{
				return;
			}
			if ( e.sender is Card )
			{
				var card = (Card)e.sender;
				// A card with ignoreArrangeCardForMagicCard set can change face without the pile
				// being re-laid out.
				if ( card.ignoreArrangeCardForMagicCard == true )
				{
					//current change should not change arrange
					return;
				}
			}
			if ( !( viewBehaviour is CardPileViewBehaviourDeck ) )
			{
				ArrangeCardViews();
			}
		}

		private void AddEventListeners()
		{
			pileModel.pileBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdate<PileHighlight>>( this, AtPileHighlightChanged );
		}

		private void RemoveEventListeners()
		{
			if ( pileModel != null )
			{
				pileModel.pileBus.RemoveListener<Jalbelio.Events.PrivateChannel.PropertyUpdate<PileHighlight>>( this, AtPileHighlightChanged );
			}
			if ( cardViews != null )
			{
				for ( int i = 0; i < cardViews.Count; i++ )
				{
					var card = cardViews[i].GetCard();
					if ( card != null ) card.myBus.RemoveAllListeners( this );
				}
			}
		}

		/// <summary>
		/// At pile highlight changed. The model handles if the highlight can be changed.
		/// It is later verified if it's compatible with the use (foundation pile are always on even if there are no cards)
		/// </summary>
		private void AtPileHighlightChanged( Jalbelio.Events.PrivateChannel.PropertyUpdate<PileHighlight> e )
		{
			if ( e.sender is CardPileModel )
			{
				var pileModel = (CardPileModel)e.sender;
				if ( ui_highlight != null )
				{
					ui_highlight.SetActive( pileModel.IsHighlighted() );
				}
			}
		}

		public override string ToString()
		{
			return "Card Pile View " + pileModel.pileType + " has " + cardViews.Count + " cards ";
		}

		/// <summary>
		/// Reset this instance. invoked by ReleaseObject
		/// </summary>
		public void Reset()
		{
			// Listeners must be removed before the views list is cleared, because removal walks
			// that list. viewBehaviour must already be set, so AttachModel has to have run.
			RemoveEventListeners();
			cardViews.Clear();
			if ( ui_highlight != null )
			{
				ui_highlight.SetActive( false );
			}
			viewBehaviour.Reset();
			viewBehaviour = null;
			letterText = null;
		}

		public void ReleaseObject()
		{
			// Release is refused while any CardViewModel is still a child. Clearing the model bus
			// also drops listeners that other objects registered on it.
			if ( transform.GetComponentInChildren<CardViewModel>() != null )
			{
				throw new UnityEngine.UnityException( "Cannot release PileVM because has cards in it" );
			}
			Reset();
			pileModel.pileBus.ClearAllEventListeners();
			pileModel = null;
			_movingPileReserved = false;
			canArrangeCards = false;

			name = "PileOutOfJob";
			PoolManager.ReleaseObject( gameObject );
		}
		#region Card Arrangements
		/// <summary>
		/// Does nothing until canArrangeCards is set. ForceArrangeCards ignores this flag.
		/// </summary>
		public void ArrangeCardViews()
		{
			if ( canArrangeCards )
			{
				viewBehaviour.ArrangeCardViews();
			}
		}

		public void ForceArrangeCards()
		{
			viewBehaviour.ArrangeCardViews();
		}
		#endregion Card Arrangements

		public List<CardViewModel> GetCardViews()
		{
			return cardViews;
		}

		// Pentru imbunatatirea hitui ce-am prins ultima carte.
		#region Bounds
		public Bounds GetVisibleCardsBounds( CardViewModel c = null )
		{
			// Builds the bounds from c, or the first interactable view, down to the bottom edge of
			// the last one. For example, first at y 0, last at y -90 and card height 150 give a
			// height of 240 and a centre y of -120. Returns empty bounds when no view is
			// interactable.
			List<CardViewModel> v = GetVisibleCardViews();

			if ( v == null || v.Count == 0 )
			{
				return new Bounds();
			}

			int idxFirstCard = 0;
			if ( c != null && v.Contains( c ) )
			{
				idxFirstCard = v.IndexOf( c );
			}

			// coltul din stanga sus al intregii suprapuneri:
			RectTransform firstCard = v[idxFirstCard].GetComponent<RectTransform>();
			// coltul din dreapta jos al intregii suprapuneri:
			RectTransform lastCard = v[v.Count - 1].GetComponent<RectTransform>();


			Vector2 pfc = firstCard.localPosition;
			Vector2 plc = lastCard.transform.localPosition - new Vector3( 0, lastCard.sizeDelta.y, 0 );

			float height = pfc.y - plc.y;
			Vector2 bpos = new Vector2( pfc.x, pfc.y - height / 2f );
			bpos = transform.parent.TransformPoint( bpos );

			Bounds result = new Bounds( bpos, new Vector2( firstCard.sizeDelta.x, height ) );

			return result;

		}
		#endregion Bounds

		#region Pile Letter Hint
		//letterText - text in a pile from tableau and foundations to hint the suit or symbol
		private Text letterText;

		/// <summary>
		/// Updates the letter hint text active if there are no cards in it (either because it's moving or empty)
		/// </summary>
		private void UpdateBaseText()
		{
			if ( letterText != null )
			{
				bool state;
				if ( cardViews.Count > 0 )
				{
					if ( cardViews.Count == 1 && (!cardViews[0].gameObject.activeSelf) )
					{
						//if the pile had just one card and it's inactive. idle in the pile (this function called by RemoveCardView)
						state = true;
					}
					else state = false;
				}
				else state = true;

				if ( letterText.enabled != state )
				{
					letterText.enabled = state;
				}
			}
		}

		#endregion Pile Letter Hint
	}
}
