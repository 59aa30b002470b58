// Stand-in for NGUI's widgets: a slider's value and a label's text, with nothing drawn.
using UnityEngine;

public class UISlider : MonoBehaviour {
	public float value = 1;
}

public class UILabel : MonoBehaviour {
	public string text = string.Empty;
}
