using UnityEngine;

public class ClimbingHold : MonoBehaviour {
	// 1 restores grip; each step above it doubles the drain.
	public int Difficulty = 1;
	public Color hiliteColor = Color.yellow;
	
	private Color baseColor;
	
	void Start() {
		baseColor = renderer.material.color;
	}
	
	void Hilite() {
		renderer.material.color = hiliteColor;
	}
	
	void Unhilite() {
		renderer.material.color = baseColor;
	}
}
