// Small working replacement for the Prime31 CharacterController2D that src/ uses: move() moves the
// object's BoxCollider2D by the delta, x first, then y, stopping short of platforms found with Physics2D
// rays from its edges, and raises the collision and trigger events. Written from its callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Prime31
{
	public class CharacterController2D : MonoBehaviour
	{
		public event Action<RaycastHit2D> onControllerCollidedEvent;
		public event Action<Collider2D> onTriggerEnterEvent;
		public event Action<Collider2D> onTriggerStayEvent;
		public event Action<Collider2D> onTriggerExitEvent;

		public LayerMask platformMask = 0;
		public LayerMask oneWayPlatformMask = 0;
		public float skinWidth = 0.02f;

		/// <summary>One-way platforms do not stop the next move down.</summary>
		public bool ignoreOneWayPlatformsThisFrame;

		/// <summary>True when the last move down was stopped.</summary>
		public bool isGrounded { get; private set; }

		private List<Collider2D> _triggers = new List<Collider2D>();

		public void move(Vector3 deltaMovement)
		{
			var box = GetComponent<BoxCollider2D>();
			isGrounded = false;
			if (deltaMovement.x != 0)
			{
				deltaMovement.x = Cast(box, new Vector2(Math.Sign(deltaMovement.x), 0), deltaMovement.x, platformMask, out _);
				transform.position += new Vector3(deltaMovement.x, 0, 0);
			}
			if (deltaMovement.y != 0)
			{
				int mask = platformMask;
				if (deltaMovement.y < 0 && !ignoreOneWayPlatformsThisFrame) mask |= oneWayPlatformMask;
				bool stopped;
				float moved = Cast(box, new Vector2(0, Math.Sign(deltaMovement.y)), deltaMovement.y, mask, out stopped);
				isGrounded = deltaMovement.y < 0 && stopped;
				transform.position += new Vector3(0, moved, deltaMovement.z);
			}
			ignoreOneWayPlatformsThisFrame = false;
			UpdateTriggers(box.bounds);
		}

		// Casts three rays from the leading edge, from inside it by the skin width, and returns the
		// signed distance the box may move.
		private float Cast(BoxCollider2D box, Vector2 direction, float delta, int mask, out bool stopped)
		{
			var b = box.bounds;
			float distance = Math.Abs(delta);
			Vector2[] origins;
			if (direction.x != 0)
			{
				float x = direction.x > 0 ? b.max.x - skinWidth : b.min.x + skinWidth;
				origins = new[] { new Vector2(x, b.min.y + skinWidth), new Vector2(x, b.center.y), new Vector2(x, b.max.y - skinWidth) };
			}
			else
			{
				float y = direction.y > 0 ? b.max.y - skinWidth : b.min.y + skinWidth;
				origins = new[] { new Vector2(b.min.x + skinWidth, y), new Vector2(b.center.x, y), new Vector2(b.max.x - skinWidth, y) };
			}
			stopped = false;
			foreach (var origin in origins)
			{
				var hit = Physics2D.Raycast(origin, direction, distance + skinWidth, mask);
				if (hit.collider == null || hit.collider == box) continue;
				distance = hit.distance - skinWidth;
				stopped = true;
				onControllerCollidedEvent?.Invoke(hit);
			}
			return stopped ? Math.Sign(delta) * distance : delta;
		}

		private void UpdateTriggers(Bounds box)
		{
			var now = Engine.Live().Where(g => g != gameObject)
				.SelectMany(g => g.components.OfType<Collider2D>())
				.Where(c => c.isTrigger && c.enabled && Overlaps(box, c.bounds)).ToList();
			foreach (var left in _triggers.Where(c => !now.Contains(c)).ToList()) onTriggerExitEvent?.Invoke(left);
			foreach (var stay in now.Where(c => _triggers.Contains(c)).ToList()) onTriggerStayEvent?.Invoke(stay);
			foreach (var entered in now.Where(c => !_triggers.Contains(c)).ToList()) onTriggerEnterEvent?.Invoke(entered);
			_triggers = now;
		}

		private static bool Overlaps(Bounds a, Bounds b)
		{
			return a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;
		}
	}
}
