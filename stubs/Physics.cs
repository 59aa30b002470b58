// Stand-in for Unity 4's physics (UnityEngine): colliders are axis-aligned boxes in world space, rigidbodies
// feel only spring joints (no gravity, no collisions), and triggers report when an overlap starts.
using System.Linq;

namespace UnityEngine {
	public class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;
		public Vector3 center;
		
		internal virtual Vector3 extents { get { return Vector3.zero; } }
		/// <summary>
		/// Bounds ignore the transform's scale and keep the box axis-aligned, unlike Unity, whose
		/// colliders scale and turn with their transform.
		/// </summary>
		internal Vector3 min { get { return transform.position + transform.rotation * center - extents; } }
		internal Vector3 max { get { return transform.position + transform.rotation * center + extents; } }
	}
	
	public class BoxCollider : Collider {
		public Vector3 size = Vector3.one;
		
		internal override Vector3 extents { get { return size / 2; } }
	}
	
	// Stands upright, as its bounding box.
	public class CapsuleCollider : Collider {
		public float radius = 0.5f;
		public float height = 2;
		
		internal override Vector3 extents { get { return new Vector3(radius, Mathf.Max(height / 2, radius), radius); } }
	}
	
	public class Rigidbody : Component {
		public bool isKinematic;
		public bool useGravity = true;
		public float mass = 1;
		public Vector3 velocity;
	}
	
	// Pulls its body toward the offset from connectedBody that it had at its first step.
	public class SpringJoint : Component {
		public Rigidbody connectedBody;
		public float spring = 2;
		public float damper = 0.2f;
		internal bool started;
		internal Vector3 offset;
	}
	
	/// <summary>
	/// Carries no data in this stub, unlike Unity's Collision, which holds the contact points,
	/// relative velocity and the other collider.
	/// </summary>
	public class Collision { }
	
	public struct RaycastHit {
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
		
		public Transform transform { get { return collider ? collider.transform : null; } }
	}
	
	public static class Physics {
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) {
			return SphereCast(new Ray(origin, direction), 0, out hitInfo, distance, layerMask);
		}
		
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) {
			return SphereCast(ray, 0, out hitInfo, distance, layerMask);
		}
		
		// The ray against each box grown by the radius; a box that holds the ray's origin is not hit.
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance, int layerMask) {
			hitInfo = new RaycastHit { distance = distance };
			Vector3 grow = Vector3.one * radius;
			foreach(Collider c in Colliders(layerMask)) {
				Vector3 lo = c.min - grow, hi = c.max + grow, normal = Vector3.zero;
				float near = 0, far = hitInfo.distance;
				for(int i = 0; i < 3 && near <= far; i++) {
					float o = ray.origin[i], d = ray.direction[i];
					if(d == 0) {
						far = o < lo[i] || o > hi[i] ? -1 : far;
						continue;
					}
					float t1 = (lo[i] - o) / d, t2 = (hi[i] - o) / d;
					if(Mathf.Min(t1, t2) > near) {
						near = Mathf.Min(t1, t2);
						normal = (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward) * (d > 0 ? -1 : 1);
					}
					far = Mathf.Min(far, Mathf.Max(t1, t2));
				}
				if(near <= far && normal != Vector3.zero) {
					hitInfo = new RaycastHit { point = ray.origin + ray.direction * near - normal * radius, normal = normal, distance = near, collider = c };
				}
			}
			return hitInfo.collider;
		}
		
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) {
			return Colliders(layerMask).Where(c => Vector3.Distance(position, Clamp(position, c.min, c.max)) <= radius).ToArray();
		}
		
		static Vector3 Clamp(Vector3 p, Vector3 min, Vector3 max) {
			return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
		}
		
		internal static bool Overlap(Collider a, Collider b) {
			Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
			return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
		}
		
		static Collider[] Colliders(int layerMask) {
			return Engine.Live<Collider>().Where(c => c.enabled && (1 << c.gameObject.layer & layerMask) != 0).ToArray();
		}
	}
}
