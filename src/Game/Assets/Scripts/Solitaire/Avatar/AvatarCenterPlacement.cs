/*
 * At start, moves this object horizontally to half the x spacing of the first GridLayoutGroup
 * returned from the scene, keeping its y position. With no grid it stays put; it also runs in edit
 * mode.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
	[ExecuteInEditMode]
	public class AvatarCenterPlacement : MHMonoBehaviour
	{
		UnityEngine.UI.GridLayoutGroup[] gridGroups;

		void Start()
		{
			base.Start ();

			gridGroups = FindObjectsOfType<UnityEngine.UI.GridLayoutGroup>();

			SetAvatarPosition();
		}

		private void SetAvatarPosition()
		{
			if (gridGroups == null || gridGroups.Length == 0)
			{
				return;
			}

			var rt = GetComponent<RectTransform>();
			float x = gridGroups[0].spacing.x;

			Vector3 postion = new Vector3(x/2, rt.anchoredPosition.y);
			GetComponent<RectTransform>().anchoredPosition = postion;
		}
	}
}
