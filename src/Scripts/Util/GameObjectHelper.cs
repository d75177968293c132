using UnityEngine;

/// <summary>
/// Placement helpers for views put under a new parent; usable as extension methods.
/// </summary>
public static class GameObjectHelper
{
	/// <summary>
	/// Puts the object at its parent's origin with no rotation and unit scale; stretched also fills the parent.
	/// </summary>
	public static void ResetLocalPositionScaleRotation(this GameObject go, bool stretched = false)
	{
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		if (stretched)
		{
			SetStretched(go);
		}
	}

	public static void SetStretched(GameObject go)
	{
		var rect = go.GetComponent<RectTransform>();
		rect.anchorMin = Vector2.zero;
		rect.anchorMax = Vector2.one;
		rect.offsetMin = Vector2.zero;
		rect.offsetMax = Vector2.zero;
	}

	public static void SetCenterd(GameObject go)
	{
		var rect = go.GetComponent<RectTransform>();
		rect.anchorMin = new Vector2(0.5f, 0.5f);
		rect.anchorMax = new Vector2(0.5f, 0.5f);
		rect.anchoredPosition = Vector2.zero;
	}

	/// <summary>
	/// Destroys the object, at once or at the end of the frame.
	/// </summary>
	public static void Clear(GameObject go, bool immediately)
	{
		if (immediately)
		{
			Object.DestroyImmediate(go);
		}
		else
		{
			Object.Destroy(go);
		}
	}

	/// <summary>
	/// Destroys every child of the transform, at once or at the end of the frame.
	/// </summary>
	public static void ClearChildren(this Transform transform, bool immediately = false)
	{
		for (int i = transform.childCount - 1; i >= 0; i--)
		{
			var child = transform.GetChild(i).gameObject;
			if (immediately)
			{
				Object.DestroyImmediate(child);
			}
			else
			{
				Object.Destroy(child);
			}
		}
	}

	public static void CopyRectTransform(GameObject from, GameObject to)
	{
		var source = from.GetComponent<RectTransform>();
		var target = to.GetComponent<RectTransform>();
		target.anchorMin = source.anchorMin;
		target.anchorMax = source.anchorMax;
		target.pivot = source.pivot;
		target.sizeDelta = source.sizeDelta;
		target.position = source.position;
		target.localScale = source.localScale;
	}

	/// <summary>
	/// Moves the object under a new parent where it stands, keeping its local scale.
	/// </summary>
	public static void SetParentKeepScale(GameObject go, Transform parent)
	{
		var scale = go.transform.localScale;
		go.transform.SetParent(parent, true);
		go.transform.localScale = scale;
	}
}
