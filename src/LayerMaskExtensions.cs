/*
 * Builds a layer mask with one bit set at each named layer's index.
 */
using UnityEngine;

public static class LayerMaskExtensions {
	public static LayerMask Create(params string[] layerNames) {
		int mask = 0;
		
		foreach(string layerName in layerNames) {
			mask |= 1 << LayerMask.NameToLayer(layerName);
		}
		
		return mask;
	}
}
