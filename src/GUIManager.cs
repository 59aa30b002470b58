/*
 * Publishes itself as instance on Awake and shows or hides the given climbUI object.
 */
using UnityEngine;

public class GUIManager : MonoBehaviour {
	public static GUIManager instance;
	
	public bool oculusEnabled;
	public GameObject climbUI;
	
	void Awake() {
		instance = this;
	}
	
	public void ToggleClimbUI(bool show) {
		climbUI.SetActive(show);
	}
}
