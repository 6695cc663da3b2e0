// Stand-in for the Unity engine's physics: axis-aligned boxes, bodies moved by their velocities, joints never
// solved. A body that meets scenery (no rigidbody) gets OnCollisionEnter and stops, and OnCollisionExit on leaving.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Impulse
	}

	public class Rigidbody : Component
	{
		internal List<Collider> Touching = new List<Collider>();

		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public float mass = 1;

		/// <summary>An impulse: the velocity gains force over mass, the spin its torque (about z) over mass.</summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			if (isKinematic)
			{
				return;
			}

			var arm = position - transform.position;
			// The mode argument is ignored, so every call acts as an impulse, and the spin gained
			// is divided by mass alone. Unity would divide the torque by the body's inertia tensor
			// instead.
			velocity = velocity + force * (1 / mass);
			angularVelocity.z += (arm.x * force.y - arm.y * force.x) / mass;
		}
	}

	/// <summary>A box of the given size around its transform's position.</summary>
	public class Collider : Component
	{
		public Vector3 size = new Vector3(1, 1, 1);

		public Rigidbody attachedRigidbody
		{
			get { return GetComponent<Rigidbody>(); }
		}

		internal Vector3 ClosestPoint(Vector3 point)
		{
			var center = transform.position;
			return new Vector3(Clamp(point.x, center.x, size.x), Clamp(point.y, center.y, size.y), Clamp(point.z, center.z, size.z));
		}

		internal bool Overlaps(Collider other, Vector3 at)
		{
			var delta = at - other.transform.position;
			return Math.Abs(delta.x) < (size.x + other.size.x) / 2 && Math.Abs(delta.y) < (size.y + other.size.y) / 2
				&& Math.Abs(delta.z) < (size.z + other.size.z) / 2;
		}

		/// <summary>Where this box, put at the point, stops against the other: moved out along the shallower axis.</summary>
		internal Vector3 PushOut(Collider other, Vector3 at)
		{
			var delta = at - other.transform.position;
			var depthX = (size.x + other.size.x) / 2 - Math.Abs(delta.x);
			var depthY = (size.y + other.size.y) / 2 - Math.Abs(delta.y);
			if (depthX < depthY)
			{
				at.x += Math.Sign(delta.x) * depthX;
			}
			else
			{
				at.y += Math.Sign(delta.y) * depthY;
			}

			return at;
		}

		private static float Clamp(float value, float center, float size)
		{
			return Math.Max(center - size / 2, Math.Min(center + size / 2, value));
		}
	}

	public struct ContactPoint
	{
		public Vector3 point;
	}

	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;

		public Collision(Collider collider, Vector3 relativeVelocity, Vector3 point)
		{
			this.collider = collider;
			this.relativeVelocity = relativeVelocity;
			contacts = new[] { new ContactPoint { point = point } };
		}
	}

	public struct JointSpring
	{
		public float spring;
		public float damper;
		public float targetPosition;
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		/// <summary>
		/// Both break limits are only stored and never checked here. In Unity, a joint is broken
		/// and removed once its force or torque passes these limits.
		/// </summary>
		public float breakForce;
		public float breakTorque;
		public Vector3 anchor;
	}

	public class FixedJoint : Joint
	{
	}

	public class HingeJoint : Joint
	{
		public bool useSpring;
		public JointSpring spring;

		/// <summary>The body's angle about z against the connected body's.</summary>
		public float angle
		{
			get { return transform.localEulerAngles.z - (connectedBody == null ? 0 : connectedBody.transform.localEulerAngles.z); }
		}
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			var hits = new List<Collider>();
			foreach (var collider in Colliders())
			{
				// Only activeSelf is checked, so a collider under an inactive parent still counts.
				// Unity leaves out colliders whose object is not active in the hierarchy.
				if (collider.gameObject.activeSelf && (collider.ClosestPoint(position) - position).magnitude <= radius)
				{
					hits.Add(collider);
				}
			}

			return hits.ToArray();
		}

		/// <summary>One physics step of the given length.</summary>
		public static void Simulate(float step)
		{
			var scenery = Colliders().FindAll(collider => collider.attachedRigidbody == null);
			foreach (var gameObject in GameObject.All.ToArray())
			{
				var body = gameObject.GetComponent<Rigidbody>();
				var own = gameObject.GetComponent<Collider>();
				if (body == null || body.isKinematic)
				{
					continue;
				}

				body.velocity = body.velocity + gravity * step;
				var next = body.transform.position + body.velocity * step;
				var touching = new List<Collider>();
				foreach (var collider in scenery)
				{
					if (own != null && own.Overlaps(collider, next))
					{
						touching.Add(collider);
					}
				}

				foreach (var collider in touching)
				{
					if (!body.Touching.Contains(collider))
					{
						gameObject.SendMessage("OnCollisionEnter", new Collision(collider, body.velocity, collider.ClosestPoint(body.transform.position)));
					}

					next = own.PushOut(collider, next);
				}

				foreach (var collider in body.Touching)
				{
					if (!touching.Contains(collider))
					{
						gameObject.SendMessage("OnCollisionExit", new Collision(collider, body.velocity, collider.ClosestPoint(body.transform.position)));
					}
				}

				body.Touching = touching;
				body.transform.position = next;
				if (touching.Count > 0)
				{
					body.velocity = body.angularVelocity = new Vector3();
				}

				body.transform.localEulerAngles.z += body.angularVelocity.z * step * 180 / (float)Math.PI;
			}
		}

		private static List<Collider> Colliders()
		{
			var colliders = new List<Collider>();
			foreach (var gameObject in GameObject.All)
			{
				var collider = gameObject.GetComponent<Collider>();
				if (collider != null)
				{
					colliders.Add(collider);
				}
			}

			return colliders;
		}
	}
}
