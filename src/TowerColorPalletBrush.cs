/*
 * Tints the Image and RawImage targets of one UI element with a single palette color, chosen by
 * whatColor.
 */
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower {
	public class TowerColorPalletBrush : MHMonoBehaviour {

		public ColorPallete whatColor;
		public Image[] applyToImage;
		public RawImage[] applyToRaw;

		public TowerColorPalletBrush() {
		}

		public void Apply(TowerColorPalette palette) {
			Apply(palette.GetByPalette(whatColor));
		}

		public void Apply(Color color) {
			// An empty target list falls back to the Image on this GameObject and stores it, so
			// later calls skip the lookup. If there is no such component, nothing is tinted.
			if(applyToImage.Length == 0) {
				var img = GetComponent<Image>(); 
				if(img != null) {
					applyToImage = new Image[]{img};
				}
			}
			if(applyToRaw.Length == 0) {
				var raw = GetComponent<RawImage>();
				if(raw != null) {
					applyToRaw = new RawImage[]{raw};
				}
			}
			foreach(var img in applyToImage) {
				img.color = color;
			}

			foreach(var raw in applyToRaw) {
				raw.color = color;
			}
		}
	}
}
