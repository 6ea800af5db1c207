// Stand-in for the Unity engine (UnityEngine.Physics): the fixed step moves bodies and raises trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static partial class Physics
	{
		// Touching pairs of the last step, and whether each was a trigger contact.
		static Dictionary<(Collider, Collider), bool> s_contacts = new Dictionary<(Collider, Collider), bool>(PairComparer.Instance);

		// Called by EngineHost after every FixedUpdate. Bodies move by their velocity (no gravity, no response);
		// overlapping bounds raise Enter, then Stay each step, then Exit once they part. A collider that is
		// disabled, deactivated or destroyed leaves its pairs without Exit, as in Unity 4.
		internal static void Step(float dt)
		{
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
				body.Move(dt);

			Collider[] all = Colliders(~0).ToArray();
			Bounds[] bounds = Array.ConvertAll(all, c => c.bounds);
			Rigidbody[] bodies = Array.ConvertAll(all, c => c.attachedRigidbody);
			var now = new Dictionary<(Collider, Collider), bool>(PairComparer.Instance);
			var events = new List<Action>();
			for (int i = 0; i < all.Length; i++)
			{
				for (int j = i + 1; j < all.Length; j++)
				{
					Collider a = all[i], b = all[j];
					Rigidbody ra = bodies[i], rb = bodies[j];
					bool trigger = a.isTrigger || b.isTrigger;
					// Unity's rules: one side needs a rigidbody (a moving one for collisions), never the same one.
					if ((object)ra == rb || !trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic))
						continue;
					if (!bounds[i].Intersects(bounds[j]) || Ignored(a, b))
						continue;
					bool was;
					string phase = s_contacts.TryGetValue((a, b), out was) && was == trigger ? "Stay" : "Enter";
					now[(a, b)] = trigger;
					Bounds ba = bounds[i], bb = bounds[j];
					events.Add(() => Raise(a, b, trigger, phase, ba, bb));
				}
			}
			HashSet<Collider> alive = new HashSet<Collider>(all);
			foreach (var pair in s_contacts)
			{
				if (!now.ContainsKey(pair.Key) && alive.Contains(pair.Key.Item1) && alive.Contains(pair.Key.Item2))
					events.Add(() => Raise(pair.Key.Item1, pair.Key.Item2, pair.Value, "Exit", default(Bounds), default(Bounds)));
			}
			s_contacts = now;
			events.ForEach(e => e());
		}

		static bool Ignored(Collider a, Collider b)
		{
			return (s_ignoredLayers[a.gameObject.layer] & 1 << b.gameObject.layer) != 0;
		}

		static void Raise(Collider a, Collider b, bool trigger, string phase, Bounds ba, Bounds bb)
		{
			if (trigger)
			{
				Send(a, "OnTrigger" + phase, b);
				Send(b, "OnTrigger" + phase, a);
			}
			else
			{
				Send(a, "OnCollision" + phase, Contact(a, b, ba, bb, phase == "Exit"));
				Send(b, "OnCollision" + phase, Contact(b, a, bb, ba, phase == "Exit"));
			}
		}

		// To the collider's object and, when it sits on a child, to its rigidbody's object too.
		static void Send(Collider collider, string message, object arg)
		{
			if (collider == null)
				return;
			collider.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = collider.attachedRigidbody;
			if (body != null && body.gameObject != collider.gameObject)
				body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		// One contact at the middle of the overlap, its normal along the axis of least overlap, toward self.
		static Collision Contact(Collider self, Collider other, Bounds bs, Bounds bo, bool exit)
		{
			Rigidbody rs = self.attachedRigidbody, ro = other.attachedRigidbody;
			Vector3 velocity = (ro != null ? ro.velocity : Vector3.zero) - (rs != null ? rs.velocity : Vector3.zero);
			if (exit)
				return new Collision(other, velocity, new ContactPoint[0]);
			Vector3 min = Vector3.Max(bs.min, bo.min), max = Vector3.Min(bs.max, bo.max), overlap = max - min, normal = Vector3.zero;
			int axis = overlap.x <= overlap.y && overlap.x <= overlap.z ? 0 : overlap.y <= overlap.z ? 1 : 2;
			normal[axis] = bs.center[axis] >= bo.center[axis] ? 1f : -1f;
			return new Collision(other, velocity, new[] { new ContactPoint((min + max) * 0.5f, normal, self, other) });
		}

		// Pairs of colliders by reference, either way round.
		sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
		{
			internal static readonly PairComparer Instance = new PairComparer();

			public bool Equals((Collider, Collider) x, (Collider, Collider) y)
			{
				return (object)x.Item1 == y.Item1 && (object)x.Item2 == y.Item2 || (object)x.Item1 == y.Item2 && (object)x.Item2 == y.Item1;
			}

			public int GetHashCode((Collider, Collider) pair)
			{
				return RuntimeHelpers.GetHashCode(pair.Item1) ^ RuntimeHelpers.GetHashCode(pair.Item2);
			}
		}
	}
}
