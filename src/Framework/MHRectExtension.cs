/*
 * Measures and resizes UI RectTransforms, growing or shrinking a rect around its pivot by moving
 * its offsets.
 */
using UnityEngine;

public static class RectTransformExtension
{
	public static float GetWidthFromLocalCorners(this RectTransform self)
	{
		Vector3[] corners = new Vector3[4];
		self.GetLocalCorners(corners);

		if (corners != null && corners.Length == 4)
		{
			// GetLocalCorners fills bottom-left, top-left, top-right, bottom-right, so top-right x
			// minus top-left x is the width.
			return corners[2].x - corners[1].x;
		}
		return 0;
	}

	public static void SetSize(this RectTransform trans, Vector2 newSize)
	{
		Vector2 oldSize = trans.rect.size;
		Vector2 deltaSize = newSize - oldSize;
		// The change is split by pivot so the pivot stays put: width 100 to 140 with pivot.x 0.5
		// moves offsetMin.x by -20 and offsetMax.x by +20.
		trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
		trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
	}

	public static void SetWidth(this RectTransform trans, float newSize)
	{
		SetSize(trans, new Vector2(newSize, trans.rect.size.y));
	}

	public static void SetHeight(this RectTransform trans, float newSize)
	{
		SetSize(trans, new Vector2(trans.rect.size.x, newSize));
	}
}
