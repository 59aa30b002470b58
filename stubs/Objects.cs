// Stand-in for Unity 4's object model (UnityEngine): objects, game objects, components, transforms and
// behaviours, with only the members that the project calls. Engine.cs runs them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute {
		/// <summary>
		/// The type is ignored here, while Unity adds the required component when a component of
		/// the marked class is added.
		/// </summary>
		public RequireComponent(Type requiredComponent) { }
	}
	
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }
	
	public class Object {
		public string name;
		internal bool destroyed;
		
		// As in Unity, a destroyed object is false and equals null.
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b) { return a ? ReferenceEquals(a, b) : !b; }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		
		// Clones a game object with its children and components; references inside the clone point at its
		// own parts. The clone is active, as one from a prefab asset.
		public static Object Instantiate(Object original) {
			Dictionary<Object, Object> clones = new Dictionary<Object, Object>();
			GameObject root = Clone((GameObject)original, clones);
			foreach(Object clone in clones.Values) {
				for(Type t = clone.GetType(); t != typeof(object); t = t.BaseType) {
					foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						Object value = f.GetValue(clone) as Object;
						if(!ReferenceEquals(value, null) && clones.ContainsKey(value)) {
							f.SetValue(clone, clones[value]);
						}
					}
				}
			}
			root.transform.parentTransform = null;
			root.activeSelf = true;
			return root;
		}
		
		static GameObject Clone(GameObject original, Dictionary<Object, Object> clones) {
			GameObject clone = (GameObject)original.MemberwiseClone();
			clones[original] = clone;
			clone.components = original.components.ConvertAll(c => (Component)(clones[c] = (Component)c.MemberwiseClone()));
			Engine.objects.Add(clone);
			original.transform.children.ForEach(c => Clone(c.gameObject, clones));
			((Transform)clones[original.transform]).children = original.transform.children.ConvertAll(c => (Transform)clones[c]);
			return clone;
		}
		
		/// <summary>
		/// Destruction takes effect at once here, while Unity waits until the end of the frame. A
		/// component passed here throws InvalidCastException, where Unity would remove just that
		/// component.
		/// </summary>
		public static void Destroy(Object obj) {
			GameObject g = (GameObject)obj;
			g.destroyed = true;
			g.components.ForEach(c => c.destroyed = true);
			Engine.objects.Remove(g);
			g.transform.children.ForEach(c => Destroy(c.gameObject));
		}
		
		public static T FindObjectOfType<T>() where T : Object {
			return Engine.Live<T>().FirstOrDefault();
		}
	}
	
	public sealed class GameObject : Object {
		public Transform transform;
		public int layer;
		public string tag = "Untagged";
		internal List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		
		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}
		
		public bool activeInHierarchy {
			get { return activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy); }
		}
		
		public void SetActive(bool value) {
			// Only the flag changes here, while Unity also calls OnEnable or OnDisable.
			activeSelf = value;
		}
		
		public T GetComponent<T>() where T : Component {
			return components.OfType<T>().FirstOrDefault();
		}
		
		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}
		
		public static GameObject Find(string name) {
			return Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		
		// Calls the method on every behaviour of this object, private ones too.
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			// The options are ignored, so a missing receiver passes silently even with
			// RequireReceiver, where Unity reports it.
			foreach(MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray()) {
				Engine.Call(b, methodName, value);
			}
		}
	}
	
	public class Component : Object {
		public GameObject gameObject;
		
		public Transform transform { get { return gameObject.transform; } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		
		public T GetComponent<T>() where T : Component {
			return gameObject.GetComponent<T>();
		}
		
		public void SendMessage(string methodName, SendMessageOptions options) {
			gameObject.SendMessage(methodName, null, options);
		}
		
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			gameObject.SendMessage(methodName, value, options);
		}
	}
	
	// Positions and rotations are kept relative to the parent, so children follow it.
	public class Transform : Component {
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		/// <summary>
		/// Scale is stored but never applied to child positions, unlike Unity.
		/// </summary>
		public Vector3 localScale = Vector3.one;
		
		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				if(parentTransform) {
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				// Setting null throws NullReferenceException here, while Unity detaches the
				// transform.
				value.children.Add(this);
				position = p;
				rotation = r;
			}
		}
		
		public Vector3 position {
			get { return parent ? parent.position + parent.rotation * localPosition : localPosition; }
			set { localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value; }
		}
		
		public Quaternion rotation {
			get { return parent ? parent.rotation * localRotation : localRotation; }
			set { localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value; }
		}
		
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		
		// A direct child only, as in Unity.
		public Transform FindChild(string name) {
			return children.FirstOrDefault(c => c.gameObject.name == name);
		}
		
		public Vector3 InverseTransformPoint(Vector3 position) {
			return Quaternion.Inverse(rotation) * (position - this.position);
		}
		
		public Vector3 TransformDirection(Vector3 direction) {
			return rotation * direction;
		}
		
		public void Rotate(Vector3 axis, float angle) {
			rotation = rotation * Quaternion.AngleAxis(angle, axis);
		}
	}
	
	public class Behaviour : Component {
		public bool enabled = true;
	}
	
	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;
		
		public void StartCoroutine(IEnumerator routine) {
			Engine.StartCoroutine(this, routine);
		}
	}
}
