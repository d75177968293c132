/*
 * Drives one pooled board message popup. It fills in the localized text, can show a named image
 * child, and runs a scale tween sequence that ends by returning the object to the pool. Show and
 * Hide each replace the running sequence, and both finish through ReleaseObject.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using DG.Tweening;

namespace Jalbelio.BoardMessages {
	public class BoardMessageViewModel : MHMonoBehaviour, IPoolRelease {
		
		#region MEMBERS
		private Transform messageImage;
		private Text messageText;

		/// <summary>
		/// Set by Show; until then ReleaseObject does nothing.
		/// </summary>
		private bool used = false;
		private Sequence sequence = null;

		private float animDuration = 0.25f;
		private float timeOnScreen = 2f;
		#endregion MEMBERS
		
		#region IPOOLRELEASE
		public void ReleaseObject() {
			if(!used) {
				return;
			}

			if(sequence != null) sequence.Kill();
			sequence = null;

			// Hides the image child chosen by the last Show, so that a reused instance does not
			// keep it visible.
			if(messageImage != null) {
				messageImage.gameObject.SetActive(false);
			}

			PoolManager.ReleaseObject(this.gameObject);
		}
		#endregion IPOOLRELEASE
		
		#region ANIMATE
		public void Show(string messageId, string imageId = null) {
			if(imageId != null) {
				messageImage = this.transform.FindChild("Images/" + imageId);
				if(messageImage != null) {
					messageImage.gameObject.SetActive(true);
				}
			}
			
			if(messageText == null) {
				messageText = GetComponentInChildren<Text>();
			}

			used = true;
			messageText.text = Language.Get(messageId, ConfigManager.ConfigMain.projectCode.ToString());

			// A full run is a 0.25 s grow from zero, a 2 s hold, a 0.25 s shrink and then release,
			// 2.5 s in all.
			transform.localScale = Vector3.zero;
			
			sequence = DOTween.Sequence();
			sequence.Append(transform.DOScale(Vector3.one, animDuration).SetEase(Ease.Linear));
			sequence.AppendInterval(timeOnScreen);
			sequence.Append(transform.DOScale(Vector3.zero, animDuration).SetEase(Ease.Linear));
			sequence.AppendCallback(ReleaseObject);
			
			sequence.Play();
		}

		public void Hide() {
			// Killing the running sequence drops its pending release callback. The new sequence
			// shrinks from whatever scale the object has now.
			if(sequence != null) sequence.Kill();

			sequence = DOTween.Sequence();
			sequence.Append(transform.DOScale(Vector3.zero, animDuration).SetEase(Ease.Linear));
			sequence.AppendCallback(ReleaseObject);
			
			sequence.Play();
		}
		#endregion ANIMATE
	}
}
