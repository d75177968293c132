/*
 * Draws a bracket line whose highlight is an Image on its first child. The highlight is hidden at
 * Start and switched on by SetHighlight with a sprite chosen by orientation.
 */
using UnityEngine;
using Jalbelio.Utils;
using UnityEngine.UI;

namespace AlraVex {
	public class TreeBracketViewModelWithOverlay : TreeBracketViewModel {

		private Image highlight;

		private void Start() {
			GetHighlightGO();
			highlight.gameObject.SetActive(false);
		}

		/// <summary>
		/// The lookup is lazy so SetHighlight also works if it is called before Start.
		/// </summary>
		private void GetHighlightGO() {
			if (highlight == null) {
				var t = transform.GetChild(0); 
				highlight = t.GetComponent<Image>();
			}
		}

		public override void SetHighlight (bool newValue)
		{
			GetHighlightGO();
			highlight.gameObject.SetActive(newValue);
			if (newValue) {
				if (isVertical) {
					highlight.sprite = highlightVerticalImage;
				}
				else {
					highlight.sprite = highlightImage;
				}
				// Sprites with a nine-slice border are drawn Sliced so they stretch without
				// distorting their corners.
				if (highlightVerticalImage.border != Vector4.zero) {
					highlight.type = Image.Type.Sliced;
				} else {
					highlight.type = Image.Type.Simple;
				}
			}
			else {
				highlight.sprite = null;
			}
		}
	}

}
