/*
 * Lays out a full deck of 3D cards and animates them into the poses from animationData. Start
 * shows the mockup, builds the quad meshes and 52 cards, and waits a second. It then moves the
 * cards one by one into container and finally spins the container without end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using AlraVex;

namespace Jalbelio.CardAnimations
{
	public class Card3DTestAnimationPlayer : MonoBehaviour 
	{
		public Card3DAnimationObject animationData;

		public GameObject cardPrefab;
		public Transform container;
		public GameObject gameMockup;

		private List<Card3D> cards; 
		private float animationDuration = 1.0f;
		private float animationInterval = 0.1f;

		public Card3DMeshBuilder card3DMeshBuilder;
		private Dictionary<string, Mesh> meshes = new Dictionary<string, Mesh>();

		IEnumerator Start()
		{
			gameMockup.SetActive(true);

			if (animationData == null || animationData.cards == null)
				yield break;

			yield return StartCoroutine(LoadCards());
			
			yield return new WaitForSeconds(1.0f);
			
			yield return StartCoroutine(StartAnimation());
		}

		private IEnumerator LoadCards()
		{
			GenerateMeshes();

			yield return true;

			cards = new List<Card3D>();
		
			// Cards are created suit by suit, so index i holds suit i / 13 and value i % 13.
			// StartAnimation relies on this list holding at least animationData.cards.Length
			// entries.
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 13; j++)
				{
					GameObject card = Instantiate(cardPrefab) as GameObject;
					card.transform.SetParent(transform);
					card.transform.localPosition = Vector3.zero;

					Card3D cardScript = card.GetComponent<Card3D>();
					cardScript.suit = (CardSuit)i;
					cardScript.value = (CardValue)j;

					// meshData must contain "backcover", every card front name and every
					// CardValueText entry, or these dictionary lookups throw.
					cardScript.back.GetComponent<MeshFilter>().mesh = meshes ["backcover"];
					cardScript.front.GetComponent<MeshFilter>().mesh = GetMeshForCard ((CardSuit)i, (CardValue)j);
					cardScript.ApplyNumberMesh (meshes [CardDebug.CardValueText [(CardValue)j]]);

					cardScript.numberValue.transform.localScale = card3DMeshBuilder.cardNumberRelativeSize;

					card.name = cardScript.value.ToString () + " " + cardScript.suit.ToString ();

					cards.Add(cardScript);
				}
			}
			
			yield return null;
		}

		void GenerateMeshes ()
		{
			// Clearing first lets the meshes be rebuilt without Add throwing on existing keys.
			meshes.Clear ();

			foreach (KeyValuePair<string, Vector4> data in card3DMeshBuilder.meshData)
			{
				meshes.Add (data.Key, card3DMeshBuilder.GenerateQuadMesh (data.Key, new Vector2 (data.Value.x, data.Value.y), data.Value.z, data.Value.w));
			}
		}

		Mesh GetMeshForCard (CardSuit suit, CardValue value)
		{
			return meshes [card3DMeshBuilder.GetMeshNameForCard (suit, value)];
		}

		private IEnumerator StartAnimation()
		{
			for (int i = 0; i< animationData.cards.Length; i++)
			{
				var cardData = animationData.GetCardData(cards[i].suit, cards[i].value);
			
				cards[i].transform.parent = container;

				cards[i].transform.DOLocalMove(cardData.GetPosition(), animationDuration);
				cards[i].transform.DOLocalRotate(cardData.GetRotation(), animationDuration);
				cards[i].transform.DOScale(cardData.GetScale(), animationDuration);
				
				// With 0.1 s spacing and 1 s tweens, 52 cards start over 5.1 s, and the wait after
				// the loop lets the last tween finish before the spin.
				yield return new WaitForSeconds(animationInterval);
			}
			yield return new WaitForSeconds(animationDuration);
			// Adds 360 degrees about the local Y axis every 5 s at constant speed, looping
			// forever.
			container.DOLocalRotate (new Vector3 (0, 360, 0), 5, RotateMode.LocalAxisAdd).SetRelative ().SetEase (Ease.Linear).SetLoops (-1, LoopType.Incremental);
		}
	}
}
