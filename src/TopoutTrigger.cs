using UnityEngine;

// At the top of a wall: reaching it while climbing tops out.
public class TopoutTrigger : MonoBehaviour {
	public int climbRating = 8;
	
	void OnTriggerEnter(Collider other) {
		ClimbingControlScript climber = FindObjectOfType<ClimbingControlScript>();
		
		if(climber && climber.CurrentStatus == Status.Climbing) {
			climber.StartCoroutine(climber.Topout(transform));
		}
	}
}
