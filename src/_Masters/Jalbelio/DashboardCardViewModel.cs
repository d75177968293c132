/*
 * Binds a card model to a dashboard card prefab. Init caches the image, highlight, star trail,
 * canvas group, top value image and view attributes from named children. UpdateUINow then draws
 * the card from those cached parts, calling Init first if the image or attributes are missing.
 */
using UnityEngine;
using AlraVex;
using Jalbelio.VersusSolitaire;
using UnityEngine.UI;


namespace Jalbelio.Dashboard
{
	public class DashboardCardViewModel : CardViewModel
	{
		protected Image topText;

		public DashboardCardViewModel ()
		{
		}

		private void Start()
		{
			base.Start ();
		}

		public override void Init () {
			// Returns early once all three cached parts exist, so repeated calls do no lookups.
			if (ui_img != null && ui_highlight != null && topText != null) return;

			Transform center = transform.FindChild("CenterContainer");

			if (center == null) {
				// Falls back to the first child when there is no CenterContainer.
				center = transform.GetChild (0);
			}

			Transform im = center.FindChild ("Image");

			if (im == null) {
				throw new UnityException("CardViewModel malformed prefab, no Image child");
			}
			
			Transform hl = center.FindChild ("Highlight");
			
			if (hl == null) {
				throw new UnityException("CardViewModel malformed prefab, no Highlight child");
			}
			
			Transform tr = center.FindChild ("CardTrailStars");
			
			if (tr == null) {
				throw new UnityException("CardViewModel malformed prefab, no CardTrailStars child");
			}
			
			ui_img = im.gameObject.GetComponent<Image> ();
			ui_highlight = hl.gameObject;
			ui_card_stars_trail = tr.gameObject;

			ui_canvas_group = gameObject.GetComponent<CanvasGroup> ();
			topText = center.FindChild("TopText").GetComponent<Image>();
			attributes =  GetComponent<VersusCardViewAttributes>(); 
		}

		override protected void UpdateUINow()
		{
			if (ui_img == null || attributes == null) {
				Init();
			}

			if (card == null) {
				throw new UnityException("Cannot update UI because no model card");
			}

			gameObject.name = card.ToString ();

			ui_img.sprite = attributes.GetResourceSprite(card);

			if (card.IsFaceUp())
			{
				// The cast holds when attributes came from Init, which fetches a
				// VersusCardViewAttributes component.
				Sprite charSprite = ((VersusCardViewAttributes)attributes).GetValueSprite(card.Value);

				topText.enabled = true;
				topText.sprite = charSprite;
				topText.SetNativeSize();
			}
			else
			{
				topText.enabled = false;
			}

			// The card color is applied whether or not the value image is shown.
			Color cardColor = attributes.GetCardColor(card);

			if (topText.color != cardColor)
			{
				topText.color = cardColor;
			}

			ui_highlight.SetActive (card.IsHighlighted ());
			ui_canvas_group.alpha = 1f;
		}

		void OnSelect()
		{
			UpdateUI();
		}
		
		void OnDeselect()
		{
			UpdateUI();
		}

		public void ReleaseObject()
		{
			var graphicButton = GetComponent<SelectableStateGraphic>();
			// Resets the selectable graphic to its Normal transition state before the base
			// release, so the released object does not keep another visual state.
			graphicButton.DoTransition(SelectableStateGraphic.SelectionState.Normal);
			
			base.ReleaseObject();
		}
	}
}
