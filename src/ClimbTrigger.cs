using UnityEngine;

// At the foot of a wall, facing it: a climber walking in starts to climb.
public class ClimbTrigger : MonoBehaviour {
	void OnTriggerEnter(Collider other) {
		other.SendMessage("StartClimbing", gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
