// Stand-in for GoKit, the tween library: Go.to moves a Transform's position or rotation from where it is to the
// config's value over the duration, updated each step by a behaviour of its own. Easing is linear.
using System.Collections.Generic;
using UnityEngine;

public enum GoEaseType { Linear, BackInOut, SineInOut, QuadRecipLinear }

public class GoTweenConfig {
	internal Vector3? endPosition;
	internal Quaternion? endRotation;
	internal int id;
	internal GoEaseType easeType;
	
	public GoTweenConfig position(Vector3 endValue, bool isRelative) {
		endPosition = endValue;
		return this;
	}
	
	public GoTweenConfig rotation(Quaternion endValue, bool isRelative) {
		endRotation = endValue;
		return this;
	}
	
	public GoTweenConfig setId(int id) {
		this.id = id;
		return this;
	}
	
	public GoTweenConfig setEaseType(GoEaseType easeType) {
		this.easeType = easeType;
		return this;
	}
}

public class GoTween {
	public int id { get { return config.id; } }
	internal Transform target;
	GoTweenConfig config;
	float duration, elapsed;
	Vector3 startPosition;
	Quaternion startRotation;
	
	internal GoTween(Transform target, float duration, GoTweenConfig config) {
		this.target = target;
		this.duration = duration;
		this.config = config;
		startPosition = target.position;
		startRotation = target.rotation;
	}
	
	// Moves the target on; false once the tween is complete.
	internal bool Advance(float deltaTime) {
		elapsed += deltaTime;
		float t = Mathf.Clamp01(elapsed / duration);
		if(config.endPosition.HasValue) {
			target.position = Vector3.Lerp(startPosition, config.endPosition.Value, t);
		}
		if(config.endRotation.HasValue) {
			target.rotation = Quaternion.Slerp(startRotation, config.endRotation.Value, t);
		}
		return t < 1;
	}
}

public class GoTweenRunner : MonoBehaviour {
	internal List<GoTween> tweens = new List<GoTween>();
	
	void Update() {
		tweens.RemoveAll(t => !t.target || !t.Advance(Time.deltaTime));
	}
}

public static class Go {
	static GoTweenRunner runner;
	
	public static GoTween to(Transform target, float duration, GoTweenConfig config) {
		if(!runner) {
			runner = new GameObject("GoKit").AddComponent<GoTweenRunner>();
		}
		GoTween tween = new GoTween(target, duration, config);
		runner.tweens.Add(tween);
		return tween;
	}
	
	// The running tweens with this id, or null when there are none.
	public static List<GoTween> tweensWithId(int id) {
		List<GoTween> found = runner ? runner.tweens.FindAll(t => t.id == id) : new List<GoTween>();
		return found.Count > 0 ? found : null;
	}
	
	public static void killAllTweensWithTarget(Transform target) {
		if(runner) {
			runner.tweens.RemoveAll(t => t.target == target);
		}
	}
}
