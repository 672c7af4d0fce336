// Stand-in for the engine's 2D physics (UnityEngine): axis-aligned overlap of enabled colliders on active objects,
// trigger enter/stay/exit, collision enter, and Rigidbody2D velocity moving its object.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;
		internal abstract Vector2 Extents();

		/// <summary>Centre and half size in world space; a quarter turn swaps the sides.</summary>
		internal (Vector2 centre, Vector2 half) Bounds() {
			Vector3 s = transform.lossyScale;
			Vector2 e = Extents();
			var half = new Vector2(Math.Abs(e.x * s.x), Math.Abs(e.y * s.y));
			float angle = Mathf.Repeat(transform.eulerAngles.z, 180f);
			if (angle > 45f && angle < 135f) half = new Vector2(half.y, half.x);
			return (transform.TransformPoint(offset), half);
		}
		public bool OverlapPoint(Vector2 point) {
			var b = Bounds();
			return Math.Abs(point.x - b.centre.x) <= b.half.x && Math.Abs(point.y - b.centre.y) <= b.half.y;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);
		internal override Vector2 Extents() { return size / 2f; }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal override Vector2 Extents() { return new Vector2(radius, radius); }
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity, gravityScale = 1f;
	}

	public class Collision2D
	{
		public Collider2D collider;
	}

	public static class Physics2D
	{
		internal static HashSet<(Collider2D, Collider2D)> pairs = new HashSet<(Collider2D, Collider2D)>();

		static List<Collider2D> Colliders() {
			return Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.enabled).ToList();
		}

		internal static void Simulate(float deltaTime) {
			foreach (GameObject g in Engine.objects.ToList())
				if (g.activeInHierarchy && g.GetComponent<Rigidbody2D>() is Rigidbody2D body)
					g.transform.position += (Vector3)(body.velocity * deltaTime);

			var colliders = Colliders();
			var bodies = colliders.Select(c => c.gameObject.GetComponentInParent<Rigidbody2D>()).ToList();
			var bounds = colliders.Select(c => c.Bounds()).ToList();
			var touching = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++) {
					if ((bodies[i] == null && bodies[j] == null) || (object)bodies[i] == bodies[j]) continue;
					var a = bounds[i]; var b = bounds[j];
					if (Math.Abs(a.centre.x - b.centre.x) < a.half.x + b.half.x && Math.Abs(a.centre.y - b.centre.y) < a.half.y + b.half.y)
						touching.Add((colliders[i], colliders[j]));
				}

			var messages = new List<(Collider2D to, string message, Collider2D other)>();
			foreach (var pair in touching) {
				bool trigger = pair.Item1.isTrigger || pair.Item2.isTrigger;
				string message = pairs.Contains(pair) || pairs.Contains((pair.Item2, pair.Item1))
					? (trigger ? "OnTriggerStay2D" : null)
					: (trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D");
				if (message == null) continue;
				messages.Add((pair.Item1, message, pair.Item2));
				messages.Add((pair.Item2, message, pair.Item1));
			}
			foreach (var pair in pairs)
				if (!touching.Contains(pair) && !touching.Contains((pair.Item2, pair.Item1)) && colliders.Contains(pair.Item1) && colliders.Contains(pair.Item2)
						&& (pair.Item1.isTrigger || pair.Item2.isTrigger)) {
					messages.Add((pair.Item1, "OnTriggerExit2D", pair.Item2));
					messages.Add((pair.Item2, "OnTriggerExit2D", pair.Item1));
				}
			pairs = touching;

			foreach (var m in messages) {
				// A collider turned off by an earlier message of this step gets no more triggers; both sides of a
				// collision still hear of it.
				if (m.to.destroyed || m.other.destroyed || (m.message != "OnCollisionEnter2D" && !(m.to.enabled && m.other.enabled))) continue;
				object argument = m.message == "OnCollisionEnter2D" ? new Collision2D { collider = m.other } : (object)m.other;
				foreach (MonoBehaviour b in m.to.gameObject.components.OfType<MonoBehaviour>().ToList())
					Engine.Call(b, m.message, argument, true);
			}
		}
	}
}
