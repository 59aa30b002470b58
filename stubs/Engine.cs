// Stand-in for the Unity 4 engine's loop (UnityEngine): the host calls Engine.Step for each frame, which has
// one fixed step of 0.02 s unless the host asks for another count, with the keys held during it. Also input,
// time, camera, light, audio, renderer, animator and debug, with only the members that the project calls.
// Nothing is drawn or heard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
		internal static float scrollWheel;
		internal static float time;
		static List<Routine> routines = new List<Routine>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		
		class Routine {
			public MonoBehaviour owner;
			public IEnumerator body;
			public float wake;
		}
		
		// Destroys the scene, to build a new one.
		public static void Reset() {
			objects.ToList().ForEach(Object.Destroy);
			routines.Clear();
			touching.Clear();
			time = 0;
			Random.generator = new System.Random(0);
		}
		
		// One frame, in Unity's order.
		public static void Step(IEnumerable<KeyCode> held, float scroll, int fixedSteps = 1) {
			lastKeys = keys;
			keys = new HashSet<KeyCode>(held);
			scrollWheel = scroll;
			MonoBehaviour[] fresh = Behaviours().Where(b => !b.started).ToArray();
			foreach(MonoBehaviour b in fresh.Where(b => !b.awoken)) {
				b.awoken = true;
				// Awake waits for the next Step here, while Unity calls it as soon as an active
				// object gets the component.
				Call(b, "Awake", null);
			}
			foreach(MonoBehaviour b in fresh) {
				b.started = true;
				Call(b, "Start", null);
			}
			for(int i = 0; i < fixedSteps; i++) {
				Send("FixedUpdate", null);
				Springs();
				Triggers();
			}
			Send("Update", null);
			foreach(Routine r in routines.ToArray()) {
				if(time + 1e-4f >= r.wake) {
					Resume(r);
				}
			}
			foreach(MonoBehaviour b in Behaviours().Where(b => b.GetComponent<Animator>())) {
				Call(b, "OnAnimatorMove", null);
				Call(b, "OnAnimatorIK", 0);
			}
			time += Time.deltaTime * fixedSteps;
		}
		
		internal static IEnumerable<T> Live<T>() {
			return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
		}
		
		static MonoBehaviour[] Behaviours() {
			return Live<MonoBehaviour>().Where(b => b.enabled).ToArray();
		}
		
		static void Send(string methodName, object value) {
			foreach(MonoBehaviour b in Behaviours()) {
				Call(b, methodName, value);
			}
		}
		
		internal static void Call(MonoBehaviour b, string methodName, object value) {
			MethodInfo m = b.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if(m != null) {
				m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length > 0 ? new[] { value } : null, null);
			}
		}
		
		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body) {
			Routine r = new Routine { owner = owner, body = body };
			routines.Add(r);
			Resume(r);
		}
		
		static void Resume(Routine r) {
			// A routine ends here only when its owner is destroyed, while Unity also stops it when
			// the owner's object is deactivated.
			if(!r.owner || !r.body.MoveNext()) {
				routines.Remove(r);
			} else {
				WaitForSeconds wait = r.body.Current as WaitForSeconds;
				r.wake = time + (wait != null ? wait.seconds : 0);
			}
		}
		
		// force = spring × stretch less damper × relative velocity, the opposite force on a connected body.
		static void Springs() {
			foreach(SpringJoint j in Live<SpringJoint>()) {
				Rigidbody body = j.rigidbody, other = j.connectedBody;
				Vector3 anchor = other ? other.transform.position : Vector3.zero;
				if(!j.started) {
					j.started = true;
					j.offset = body.transform.position - anchor;
				}
				Vector3 force = j.spring * (anchor + j.offset - body.transform.position) - j.damper * (body.velocity - (other ? other.velocity : Vector3.zero));
				if(!body.isKinematic) {
					body.velocity += force * Time.deltaTime / body.mass;
				}
				if(other && !other.isKinematic) {
					other.velocity -= force * Time.deltaTime / other.mass;
				}
			}
			// Only velocity moves bodies here, with no gravity and no collisions, unlike Unity's
			// physics.
			foreach(Rigidbody r in Live<Rigidbody>().Where(r => !r.isKinematic)) {
				r.transform.position += r.velocity * Time.deltaTime;
			}
		}
		
		// OnTriggerEnter to both objects when an enabled collider starts to overlap an enabled trigger.
		static void Triggers() {
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			Collider[] colliders = Live<Collider>().Where(c => c.enabled).ToArray();
			foreach(Collider trigger in colliders.Where(c => c.isTrigger)) {
				// Unity sends trigger messages only when one side has a Rigidbody, but this stub
				// pairs any enabled trigger with any enabled collider.
				foreach(Collider other in colliders.Where(c => !c.isTrigger && Physics.Overlap(trigger, c))) {
					if(now.Add((trigger, other)) && !touching.Contains((trigger, other))) {
						trigger.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
						other.SendMessage("OnTriggerEnter", trigger, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			touching = now;
		}
	}
	
	public enum KeyCode { A, D, E, F, Q, S, W, LeftShift, RightShift, UpArrow, DownArrow, LeftArrow, RightArrow, Mouse0, Mouse1 }
	
	public static class Input {
		public static bool GetKey(KeyCode key) { return Engine.keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return GetKey(key) && !Engine.lastKeys.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		
		public static float GetAxis(string axisName) {
			switch(axisName) {
				// Keys give a raw -1, 0 or 1 at once, while Unity's default keyboard axes ramp up
				// and down by sensitivity and gravity.
				case "Horizontal": return Held(KeyCode.D, KeyCode.RightArrow) - Held(KeyCode.A, KeyCode.LeftArrow);
				case "Vertical": return Held(KeyCode.W, KeyCode.UpArrow) - Held(KeyCode.S, KeyCode.DownArrow);
				case "Mouse ScrollWheel": return Engine.scrollWheel;
			}
			throw new ArgumentException("Input Axis " + axisName + " is not setup.");
		}
		
		static float Held(KeyCode key, KeyCode arrow) { return GetKey(key) || GetKey(arrow) ? 1 : 0; }
	}
	
	public static class Time {
		/// <summary>
		/// This is always 0.02, in Update as in FixedUpdate, while Unity's value varies from frame
		/// to frame outside FixedUpdate.
		/// </summary>
		public static float deltaTime { get { return 0.02f; } }
	}
	
	public class WaitForSeconds {
		internal float seconds;
		
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	
	public static class Debug {
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}
	
	public class Camera : Behaviour {
		public static Camera main { get { return Engine.Live<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); } }
		
		// A ray from the camera along its forward: the player aims at the view's centre.
		public Ray ViewportPointToRay(Vector3 position) {
			return new Ray(transform.position, transform.forward);
		}
	}
	
	public class Light : Behaviour { }
	
	public class AudioSource : Behaviour {
		public float pitch = 1;
		public float volume = 1;
	}
	
	public class Material {
		public Color color = Color.white;
	}
	
	public class Renderer : Component {
		public Material material = new Material();
	}
	
	public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }
	
	public struct AnimatorStateInfo {
		public int nameHash;
	}
	
	// Keeps parameters and the state that the host plays; IK and look-at setters keep their values.
	public class Animator : Behaviour {
		public float speed = 1;
		public float lookAtWeight;
		public Vector3 lookAtPosition;
		Dictionary<string, float> parameters = new Dictionary<string, float>();
		int stateHash;
		Vector3[] ikPositions = new Vector3[4];
		Quaternion[] ikRotations = new Quaternion[4];
		float[] ikPositionWeights = new float[4], ikRotationWeights = new float[4];
		
		public static int StringToHash(string name) {
			int hash = 0;
			foreach(char c in name) {
				hash = hash * 31 + c;
			}
			return hash;
		}
		
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public float GetFloat(string name) { float value; parameters.TryGetValue(name, out value); return value; }
		public void SetBool(string name, bool value) { SetFloat(name, value ? 1 : 0); }
		public bool GetBool(string name) { return GetFloat(name) != 0; }
		
		public void Play(string stateName) { stateHash = StringToHash("Base Layer." + stateName); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { nameHash = stateHash }; }
		
		public void SetLookAtWeight(float weight) { lookAtWeight = weight; }
		public void SetLookAtPosition(Vector3 lookAtPosition) { this.lookAtPosition = lookAtPosition; }
		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { ikPositions[(int)goal] = goalPosition; }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { ikRotations[(int)goal] = goalRotation; }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { ikPositionWeights[(int)goal] = value; }
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) { ikRotationWeights[(int)goal] = value; }
	}
}
