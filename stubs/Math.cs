// Stand-in for Unity 4's math types (UnityEngine): only the members that the project calls, computed for real.
using System;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		
		public Vector3(float x, float y, float z) {
			this.x = x; this.y = y; this.z = z;
		}
		
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return Mathf.Sqrt(sqrMagnitude); } }
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
		
		public float this[int axis] { get { return axis == 0 ? x : axis == 1 ? y : z; } }
		
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return a * d; }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		// As in Unity, vectors closer than 1e-5 are equal.
		public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		
		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static float SqrMagnitude(Vector3 a) { return a.sqrMagnitude; }
		public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * Mathf.Clamp01(t); }
		
		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
			Vector3 d = target - current;
			float m = d.magnitude;
			return m <= maxDistanceDelta || m == 0 ? target : current + d / m * maxDistanceDelta;
		}
		
		/// <summary>
		/// This prints two decimals, where Unity 4 prints one.
		/// </summary>
		public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
	}
	
	public struct Quaternion {
		public float x, y, z, w;
		
		public Quaternion(float x, float y, float z, float w) {
			this.x = x; this.y = y; this.z = z; this.w = w;
		}
		
		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }
		
		public static Quaternion operator *(Quaternion a, Quaternion b) {
			return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
		
		public static Vector3 operator *(Quaternion q, Vector3 v) {
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = 2 * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}
		
		public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
		
		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			axis = axis.normalized;
			double h = angle * Mathf.Deg2Rad / 2;
			float s = (float)Math.Sin(h);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
		}
		
		// Unity's order: z first, then x, then y.
		public static Quaternion Euler(Vector3 euler) {
			return AngleAxis(euler.y, Vector3.up) * AngleAxis(euler.x, Vector3.right) * AngleAxis(euler.z, Vector3.forward);
		}
		
		public Vector3 eulerAngles {
			get {
				Vector3 f = this * Vector3.forward, r = this * Vector3.right, u = this * Vector3.up;
				return new Vector3(Degrees(Math.Asin(Mathf.Clamp(-f.y, -1, 1))), Degrees(Math.Atan2(f.x, f.z)), Degrees(Math.Atan2(r.y, u.y)));
			}
		}
		
		static float Degrees(double radians) {
			float d = (float)(radians * Mathf.Rad2Deg);
			return d < 0 ? d + 360 : d;
		}
		
		public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }
		
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
			Vector3 f = forward.normalized, r = Vector3.Cross(upwards, f).normalized, u = Vector3.Cross(f, r);
			// A zero forward gives identity without a word, while Unity also logs a message.
			if(f == Vector3.zero) {
				return identity;
			}
			// The rotation whose matrix has the columns r, u and f.
			float s;
			if(r.x + u.y + f.z > 0) {
				s = Mathf.Sqrt(r.x + u.y + f.z + 1) * 2;
				return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
			} else if(r.x > u.y && r.x > f.z) {
				s = Mathf.Sqrt(1 + r.x - u.y - f.z) * 2;
				return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			} else if(u.y > f.z) {
				s = Mathf.Sqrt(1 + u.y - r.x - f.z) * 2;
				return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
			}
			s = Mathf.Sqrt(1 + f.z - r.x - u.y) * 2;
			return new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s);
		}
		
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) {
			return Blend(a, b, 1 - Mathf.Clamp01(t), Mathf.Clamp01(t));
		}
		
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			double angle = Math.Acos(Mathf.Min(1, Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w)));
			if(angle < 1e-3) {
				return Lerp(a, b, t);
			}
			return Blend(a, b, (float)(Math.Sin((1 - t) * angle) / Math.Sin(angle)), (float)(Math.Sin(t * angle) / Math.Sin(angle)));
		}
		
		// The normalized sum of ka × a and kb × b, taking b on a's side.
		static Quaternion Blend(Quaternion a, Quaternion b, float ka, float kb) {
			if(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0) {
				kb = -kb;
			}
			Quaternion q = new Quaternion(a.x * ka + b.x * kb, a.y * ka + b.y * kb, a.z * ka + b.z * kb, a.w * ka + b.w * kb);
			float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}
	}
	
	public static class Mathf {
		public const float Deg2Rad = (float)(Math.PI / 180);
		public const float Rad2Deg = (float)(180 / Math.PI);
		
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static float Clamp01(float value) { return Clamp(value, 0, 1); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
	}
	
	public static class Random {
		/// <summary>
		/// The generator is seeded with 0 and reseeded by Engine.Reset, so runs repeat, unlike
		/// Unity, whose seed changes from run to run.
		/// </summary>
		internal static System.Random generator = new System.Random(0);
		
		/// <summary>
		/// NextDouble stays below 1, so max is never returned, while Unity's float Range can return
		/// max.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)generator.NextDouble() * (max - min); }
	}
	
	public struct Color {
		public float r, g, b, a;
		
		public Color(float r, float g, float b, float a) {
			this.r = r; this.g = g; this.b = b; this.a = a;
		}
		
		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color yellow { get { return new Color(1, 0.92f, 0.016f, 1); } }
		public static Color cyan { get { return new Color(0, 1, 1, 1); } }
	}
	
	public struct Ray {
		public Vector3 origin, direction;
		
		public Ray(Vector3 origin, Vector3 direction) {
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}
	
	public struct LayerMask {
		// The project's layers, as its tag manager names them.
		static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "", "Climbable", "Grabbable" };
		
		public int value;
		
		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
		
		public static int NameToLayer(string layerName) { return Array.IndexOf(layerNames, layerName); }
	}
}
