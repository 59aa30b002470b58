using UnityEngine;

// Where a hand or foot goes. A point of Vector3.zero means "no hold".
public struct HoldTarget {
	public Vector3 point;
	public Vector3 wristPosition;
	public Quaternion rotation;
	public Transform transform;
	
	public void SetProps(RaycastHit hit) {
		SetProps(hit.point, hit.normal, hit.transform);
	}
	
	public void SetProps(Vector3 point, Vector3 normal, Transform transform) {
		this.point = point;
		this.transform = transform;
		
		// The wrist rests a little out from the hold, and the hand faces it.
		wristPosition = point + normal * 0.1f;
		rotation = Quaternion.LookRotation(-normal);
	}
}
