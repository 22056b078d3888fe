// Stand-in for Unity's 2D physics queries that src/ calls: Collider2D, BoxCollider2D, EdgeCollider2D,
// Rigidbody2D, Physics2D.Raycast and RaycastHit2D. Boxes are axis-aligned; there are no forces and no
// gravity simulation. Not Unity's code: written from the calls in src/.
using System;
using System.Linq;

namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		/// <summary>Empty while the collider is disabled or its object inactive, as in Unity.</summary>
		public Bounds bounds { get { return enabled && gameObject.activeInHierarchy ? Box : new Bounds(); } }

		protected abstract Bounds Box { get; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);

		/// <summary>Centred on the object's position plus the offset.</summary>
		protected override Bounds Box
		{
			get { return new Bounds(transform.position + (Vector3)offset, new Vector3(size.x, size.y, 0)); }
		}
	}

	public class EdgeCollider2D : Collider2D
	{
		public Vector2[] points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };

		/// <summary>The box around the points, placed at the object's position plus the offset.</summary>
		protected override Bounds Box
		{
			get
			{
				Vector3 origin = transform.position + (Vector3)offset;
				float minX = points.Min(p => p.x), maxX = points.Max(p => p.x);
				float minY = points.Min(p => p.y), maxY = points.Max(p => p.y);
				return new Bounds(origin + new Vector3((minX + maxX) / 2, (minY + maxY) / 2, 0), new Vector3(maxX - minX, maxY - minY, 0));
			}
		}
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float gravityScale = 1;

		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		public void MovePosition(Vector2 position) { this.position = position; }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public Vector2 normal;
		public float distance;
	}

	public static class Physics2D
	{
		/// <summary>
		/// The nearest enabled collider on an active object of a layer in the mask that the ray meets within
		/// the distance; a ray that starts inside a collider hits it at distance 0.
		/// </summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = ~4)
		{
			var dir = direction.normalized;
			var best = new RaycastHit2D();
			float bestDistance = float.PositiveInfinity;
			foreach (var go in Engine.Live())
			{
				if ((layerMask & (1 << go.layer)) == 0) continue;
				foreach (var collider in go.components.OfType<Collider2D>())
				{
					if (!collider.enabled) continue;
					if (Intersect(origin, dir, distance, collider.bounds, out var t, out var normal) && t < bestDistance)
					{
						bestDistance = t;
						best = new RaycastHit2D { collider = collider, point = origin + dir * t, normal = normal, distance = t };
					}
				}
			}
			return best;
		}

		private static bool Intersect(Vector2 o, Vector2 d, float distance, Bounds b, out float t, out Vector2 normal)
		{
			float tMin = 0, tMax = distance;
			normal = -d;
			float[] origin = { o.x, o.y }, dir = { d.x, d.y }, min = { b.min.x, b.min.y }, max = { b.max.x, b.max.y };
			for (int axis = 0; axis < 2; axis++)
			{
				if (Math.Abs(dir[axis]) < 1e-7f)
				{
					if (origin[axis] < min[axis] || origin[axis] > max[axis]) { t = 0; return false; }
					continue;
				}
				float t1 = (min[axis] - origin[axis]) / dir[axis], t2 = (max[axis] - origin[axis]) / dir[axis];
				if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
				if (t1 > tMin)
				{
					tMin = t1;
					normal = axis == 0 ? new Vector2(-Math.Sign(dir[0]), 0) : new Vector2(0, -Math.Sign(dir[1]));
				}
				tMax = Math.Min(tMax, t2);
				if (tMin > tMax) { t = 0; return false; }
			}
			t = tMin;
			return true;
		}
	}
}
