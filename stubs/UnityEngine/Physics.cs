// Stand-in for Unity's bounds and colliders and the mesh and canvas renderers: Bounds does the box maths;
// a BoxCollider is a box around its object; MeshFilter keeps its mesh. Nothing collides or is drawn.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
		public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }
		public bool Contains(Vector3 p)
		{
			var a = min; var b = max;
			return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
		}
		public Vector3 ClosestPoint(Vector3 p)
		{
			var a = min; var b = max;
			return new Vector3(Mathf.Clamp(p.x, a.x, b.x), Mathf.Clamp(p.y, a.y, b.y), Mathf.Clamp(p.z, a.z, b.z));
		}
		public override string ToString() { return "Center: " + center + ", Extents: " + extents; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		/// <summary>
		/// Rotation is ignored and the size is only scaled, while Unity's bounds grows to the
		/// world-axis box around the rotated collider.
		/// </summary>
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
	}

	public class Collider2D : Behaviour { }
	public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; public Vector2 offset; }

	public class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get { return mesh; } set { mesh = value; } } }
	public class CanvasRenderer : Component { }
}
