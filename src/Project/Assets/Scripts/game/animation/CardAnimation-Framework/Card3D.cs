using UnityEngine;
using AlraVex;
using System;

namespace Jalbelio.CardAnimations {
	/// <summary>
	/// Shows the number mesh on the red or the black child, depending on the suit.
	/// </summary>
	public class Card3D : MonoBehaviour {
		public GameObject front;
		public GameObject back;
		public GameObject numberValue;
		public GameObject numberValueRed;
		public GameObject numberValueBlack;
		public CardSuit suit;
		public CardValue value;

		/// <summary>
		/// Diamonds and hearts use the red child and all other suits use the black one. The unused
		/// child is deactivated and never re-enabled here, so changing suit after a call leaves
		/// both hidden.
		/// </summary>
		public void ApplyNumberMesh(Mesh m) {
			if (suit == CardSuit.DIAMOND || suit == CardSuit.HEART) {
				numberValueBlack.SetActive(false);
				numberValueRed.GetComponent<MeshFilter>().mesh = m;
			} else {
				numberValueRed.SetActive(false);
				numberValueBlack.GetComponent<MeshFilter>().mesh = m;
			}
		}
	}

	[System.Serializable]
	public class Card3DAnimationObject : ScriptableObject {
		[SerializeField]
		public CardData[] cards;

		/// <summary>
		/// Returns the first entry matching both suit and value, or null when none matches. cards
		/// must be assigned, or this throws.
		/// </summary>
		public CardData GetCardData(CardSuit suit, CardValue value) {
			for(int i = 0; i < cards.Length; i++){
				if(cards[i].GetCardSuit() == suit && cards[i].GetCardValue() == value){
					return cards[i];
				}
			}
			return null;
		}
	}
	/// <summary>
	/// A card data to be saved in Card3DAnimationObject
	/// </summary>
	[System.Serializable]
	public class CardData {

		/// <summary>
		/// The position.
		/// </summary>
		[SerializeField]
		private Vector3 position;
		/// <summary>
		/// The rotation.
		/// </summary>
		[SerializeField]
		private Vector3 rotation;
		/// <summary>
		/// The scale.
		/// </summary>
		[SerializeField]
		private Vector3 scale = new Vector3(1, 1, 1);
		/// <summary>
		/// <c>true</c>, the cards shows its back face.
		/// <c>false</c>, the cards shows its front face.
		/// </summary>
		[SerializeField]
		private bool backFace;
		/// <summary>
		/// The card suit, only for front face card.
		/// It has type CardSuit, but convert it to int to enable serialization
		/// </summary>
		[SerializeField]
		private int suit;
		/// <summary>
		/// The card value, onlf for front face card.
		/// It has type CardValue, but convert it to int to enable serialization
		/// </summary>
		[SerializeField]
		private int value;

		/// <summary>
		/// suit and value stay 0 here, so GetCardSuit and GetCardValue return (CardSuit)0 and
		/// (CardValue)0 for back-face entries.
		/// </summary>
		public CardData (Vector3 position, Vector3 rotation, Vector3 scale, bool backFace = false)
		{
			this.position = position;
			this.rotation = rotation;
			this.scale = scale;

			this.backFace = backFace;
		}

		public CardData (Vector3 position, Vector3 rotation, Vector3 scale, CardSuit suit, CardValue value)
		{
			this.position = position;
			this.rotation = rotation;
			this.scale = scale;

			this.suit = (int)suit;
			this.value = (int)value;

			this.backFace = false;
		}

		public Vector3 GetPosition() {
			return position;
		}

		public Vector3 GetRotation() {
			return rotation;
		}

		public Vector3 GetScale() {
			return scale;
		}

		public bool IsBackFace() {
			return backFace;
		}

		public CardSuit GetCardSuit() {
			return (CardSuit)suit;
		}

		public CardValue GetCardValue() {
			return (CardValue)value;
		}

		public override string ToString()
		{
			return string.Format ("[CardData] " + (CardSuit)suit + " " + (CardValue)value);
		}

	}

}
