using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
	// The scene's instance, or null when it has none.
	public static T Instance {
		get {
			return FindObjectOfType<T>();
		}
	}
}
