// Stand-in for Unity's Transform and RectTransform: the hierarchy (Find by path, FindChild, siblings)
// and positions. Not Unity: the plain part the game calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parent_;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal void CopyFrom(Transform other)
		{
			localPosition = other.localPosition;
			localRotation = other.localRotation;
			localScale = other.localScale;
			if (this is RectTransform rt && other is RectTransform o) rt.CopyRect(o);
		}

		public Transform parent { get { return parent_; } set { SetParent(value, true); } }
		public Transform root { get { var t = this; while (t.parent_ != null) t = t.parent_; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parent_) return;
			var go = gameObject;
			bool wasActive = go.activeInHierarchy;
			bool asset = go.isAsset;
			Vector3 world = position;
			if (parent_ != null) parent_.children.Remove(this);
			else Engine.RemoveRoot(go);
			parent_ = p;
			if (p != null) { p.children.Add(this); go.isAsset = p.gameObject.isAsset; }
			else { go.isAsset = asset; if (!asset) Engine.AddRoot(go); }
			// Only the world position is kept when worldPositionStays is true; world rotation and
			// scale are not carried over, unlike Unity, which keeps all three.
			if (worldPositionStays) position = world;
			bool nowActive = go.activeInHierarchy;
			if (wasActive != nowActive) Engine.ActivationChanged(go, nowActive);
		}

		public int GetSiblingIndex() { return parent_ == null ? 0 : parent_.children.IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			if (parent_ == null) return;
			parent_.children.Remove(this);
			parent_.children.Insert(Mathf.Clamp(index, 0, parent_.children.Count), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public void DetachChildren() { foreach (var c in children.ToList()) c.SetParent(null); }
		public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parent_) if (t == p) return true; return false; }

		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				t = t.children.FirstOrDefault(c => c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string path) { return Find(path); }

		public Vector3 position
		{
			get { return parent_ == null ? localPosition : parent_.TransformPoint(localPosition); }
			set { localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parent_ == null ? localRotation : parent_.rotation * localRotation; }
			set { localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parent_ == null ? localScale : Vector3.Scale(parent_.lossyScale, localScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var s = lossyScale;
			var local = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		/// <summary>
		/// Adds d straight to localPosition, so the transform's own rotation and scale are ignored,
		/// unlike Unity, whose Translate(Vector3) moves along the transform's own axes.
		/// </summary>
		public void Translate(Vector3 d) { localPosition += d; }
		public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
		/// <summary>
		/// Does nothing in this stub, unlike Unity, which turns the transform so its forward axis
		/// points at the target.
		/// </summary>
		public void LookAt(Transform target) { }
	}

	public class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
		}
		/// <summary>
		/// Built from sizeDelta and pivot alone, ignoring anchors and parent size, unlike Unity,
		/// where stretched anchors add the parent's span to the size.
		/// </summary>
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

		internal void CopyRect(RectTransform o)
		{
			anchorMin = o.anchorMin; anchorMax = o.anchorMax; pivot = o.pivot; sizeDelta = o.sizeDelta;
		}

		public void GetLocalCorners(Vector3[] corners)
		{
			var r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
			corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
		}
		public void GetWorldCorners(Vector3[] corners)
		{
			GetLocalCorners(corners);
			for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
		}
		/// <summary>
		/// Empty here, unlike Unity, which sets anchors, position and size from the given edge.
		/// </summary>
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size) { }
		public void ForceUpdateRectTransforms() { }

		public enum Axis { Horizontal, Vertical }
		public enum Edge { Left, Right, Top, Bottom }
	}
}
