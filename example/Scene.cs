// The start: plays Unity's part for src/ClimbingControlScript.cs. It builds the scene in code, plays the
// animator controller, and runs the player's lines from standard input, printing a line after each:
//   N KEY...     holds those keys (KeyCode names, and ScrollDown) for N steps of 0.02 s
//   look X Y Z   keeps the cameras pointing at that point, as a player's mouse would
// With --oculus, Oculus mode is on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class Scene {
	public ClimbingControlScript climber;
	public Animator anim;
	public GUIManager gui;
	public FacebookManager facebook;
	public TopoutTrigger topout;
	public List<ClimbingHold> holds = new List<ClimbingHold>();
	public Light headLamp;
	public UISlider[] bars;
	public UILabel timeLabel, topoutScore;
	public Transform lookTarget;
	public List<Camera> cameras = new List<Camera>();
	public Vector3? look;
	string score = string.Empty;
	
	public static void Main(string[] args) {
		// Any argument equal to --oculus turns Oculus mode on, and the other arguments are
		// ignored.
		Scene scene = new Scene(args.Contains("--oculus"));
		string line;
		while((line = Console.ReadLine()) != null) {
			// Blank lines and lines starting with # are skipped. Every other line prints one
			// report, which runs to two lines when a new top-out score appears.
			if(line.Trim().Length > 0 && !line.StartsWith("#")) {
				Console.WriteLine(scene.Run(line));
			}
		}
	}
	
	public Scene(bool oculus) {
		// Reset destroys the objects of any previous scene and restarts time and the seeded random
		// generator, so the same input replays the same run.
		Engine.Reset();
		
		// A rock wall 4 units ahead, its top at 5, with holds up to the top, each next one within arm reach.
		Box(Make("Wall", new Vector3(0, 2, 5), null, 8), new Vector3(10, 6, 2), false);
		for(int i = 0; i < 8; i++) {
			// Holds alternate left and right of centre and rise 0.5 a step, from Hold1 at height 1
			// to Hold8 at 4.5. A z of 3.95 puts them just out from the wall's face at z 4. Layers
			// 8 and 9 are the ones the LayerMask stub names Climbable and Grabbable.
			GameObject hold = Make("Hold" + (i + 1), new Vector3(i % 2 == 0 ? -0.3f : 0.3f, 1 + 0.5f * i, 3.95f), null, 9);
			hold.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
			Box(hold, new Vector3(0.2f, 0.1f, 0.1f), false);
			// ClimbingHold.Start and Report both read renderer.material, so each hold needs this
			// Renderer. Without it GetComponent gives null and Start throws.
			hold.AddComponent<Renderer>();
			holds.Add(hold.AddComponent<ClimbingHold>());
			// Difficulty cycles 1, 4, 2, 3, so Hold1 and Hold5 get 1 and Hold2 and Hold6 get 4.
			holds[i].Difficulty = new[] { 1, 4, 2, 3 }[i % 4];
		}
		GameObject foot = Make("ClimbTrigger", new Vector3(0, 1, 3.5f), null, 0);
		Box(foot, new Vector3(3, 2, 1), true);
		foot.AddComponent<ClimbTrigger>();
		GameObject top = Make("Topout", new Vector3(0, 4, 4.5f), null, 0);
		Box(top, new Vector3(3, 1, 1), true).center = new Vector3(0, 0.8f, -0.5f);
		topout = top.AddComponent<TopoutTrigger>();
		topout.climbRating = 8;
		
		GameObject hud = Make("ClimbUI", Vector3.zero, null, 0);
		// The array's order decides what Report prints: indexes 0 and 1 are printed as hands, and
		// 2 and 3 as arms.
		bars = new[] { "LeftHoldPower", "RightHoldPower", "LeftHandPower", "RightHandPower" }.Select(n => Make(n, Vector3.zero, hud.transform, 0).AddComponent<UISlider>()).ToArray();
		timeLabel = Make("TimeLabel", Vector3.zero, hud.transform, 0).AddComponent<UILabel>();
		// TopoutScore has no parent, so it stays active while the HUD object is hidden.
		topoutScore = Make("TopoutScore", Vector3.zero, null, 0).AddComponent<UILabel>();
		// GUIManager.instance is set only once the first Engine.Step has run Awake.
		gui = Make("GUIManager", Vector3.zero, null, 0).AddComponent<GUIManager>();
		gui.climbUI = hud;
		gui.oculusEnabled = oculus;
		facebook = Make("FacebookManager", Vector3.zero, null, 0).AddComponent<FacebookManager>();
		lookTarget = Make("LookTarget", Vector3.zero, null, 0).transform;
		
		GameObject body = Make("Climber", Vector3.zero, null, 0);
		anim = body.AddComponent<Animator>();
		body.AddComponent<Rigidbody>();
		CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
		capsule.radius = 0.3f;
		capsule.height = 1.8f;
		capsule.center = new Vector3(0, 0.9f, 0);
		body.AddComponent<AudioSource>().volume = 0;
		climber = body.AddComponent<ClimbingControlScript>();
		climber.pelvis = Make("Pelvis", new Vector3(0, 0.9f, 0), body.transform, 0).transform;
		climber.leftShoulder = Make("LeftShoulder", new Vector3(-0.2f, 1.4f, 0), body.transform, 0).transform;
		climber.rightShoulder = Make("RightShoulder", new Vector3(0.2f, 1.4f, 0), body.transform, 0).transform;
		Transform head = Make("Head", new Vector3(0, 1.6f, 0.1f), body.transform, 0).transform;
		headLamp = Make("Headlamp", head.position, head, 0).AddComponent<Light>();
		cameras.Add(Make("Main Camera", head.position, head, 0).AddComponent<Camera>());
		// Camera.main looks for this tag, and in Oculus mode the two eye cameras stay untagged.
		cameras[0].gameObject.tag = "MainCamera";
		if(oculus) {
			cameras.Add(Make("CameraLeft", head.position - new Vector3(0.03f, 0, 0), head, 0).AddComponent<Camera>());
			cameras.Add(Make("CameraRight", head.position + new Vector3(0.03f, 0, 0), head, 0).AddComponent<Camera>());
		}
		// rigPrefab is a non-public instance field, so reflection sets it. If the field is
		// renamed, GetField gives null and this line throws.
		typeof(ClimbingControlScript).GetField("rigPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(climber, Rig());
	}
	
	// The rig prefab, kept out of the scene: the body follows the hands through the springs.
	static GameObject Rig() {
		GameObject rig = Make("ClimbingRig", Vector3.zero, null, 0);
		// While the rig is inactive, none of its parts are live, so the engine neither runs its
		// springs nor moves its bodies. Instantiate returns an active copy.
		rig.SetActive(false);
		Rigidbody spine = Make("Spine", Vector3.zero, rig.transform, 0).AddComponent<Rigidbody>();
		foreach(string side in new[] { "L", "R" }) {
			float x = side == "L" ? -1 : 1;
			Rigidbody shoulder = Make("Shoulder" + side, new Vector3(0.2f * x, 1.4f, 0), rig.transform, 0).AddComponent<Rigidbody>();
			Rigidbody hand = Make("Hand" + side, new Vector3(0.3f * x, 1, 0.4f), rig.transform, 0).AddComponent<Rigidbody>();
			Rigidbody foot = Make("Foot" + side, new Vector3(0.15f * x, 0, 0.2f), rig.transform, 0).AddComponent<Rigidbody>();
			// Hands and feet are kinematic, so springs and velocity never move them, and the
			// shoulders and spine hang from wherever they are placed.
			hand.isKinematic = foot.isKinematic = true;
			Box(hand.gameObject, Vector3.one * 0.1f, false);
			Box(foot.gameObject, Vector3.one * 0.1f, false);
			// Each joint sits on the first body and holds it at its starting offset from the
			// second. The shoulders follow the hands at spring 300, and the spine follows the
			// shoulders at a stiffer 1000.
			Join(shoulder, hand, 300, 30);
			Join(spine, shoulder, 1000, 30);
		}
		return rig;
	}
	
	static void Join(Rigidbody body, Rigidbody connectedBody, float spring, float damper) {
		SpringJoint joint = body.gameObject.AddComponent<SpringJoint>();
		joint.connectedBody = connectedBody;
		joint.spring = spring;
		joint.damper = damper;
	}
	
	/// <summary>
	/// The parent is set before the position, so the position is read as a world point and then
	/// stored relative to the parent.
	/// </summary>
	static GameObject Make(string name, Vector3 position, Transform parent, int layer) {
		GameObject g = new GameObject(name);
		g.layer = layer;
		if(parent) {
			g.transform.parent = parent;
		}
		g.transform.position = position;
		return g;
	}
	
	static BoxCollider Box(GameObject g, Vector3 size, bool isTrigger) {
		BoxCollider box = g.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = isTrigger;
		return box;
	}
	
	/// <summary>
	/// A look line changes only the aim and runs no step. Any other line starts with a step count
	/// followed by keys held in every step; for example, 3 W LeftShift holds both keys for 0.06 s.
	/// A count of 0 or less only reports.
	/// </summary>
	public string Run(string line) {
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if(words[0] == "look") {
			look = new Vector3(float.Parse(words[1]), float.Parse(words[2]), float.Parse(words[3]));
		} else {
			// The keys stay held across these steps, so GetKeyDown fires at most in the first one,
			// and not even there if the previous step held the key.
			for(int n = int.Parse(words[0]); n > 0; n--) {
				Step(words.Skip(1));
			}
		}
		return Report();
	}
	
	void Step(IEnumerable<string> keys) {
		// The cameras are aimed before the engine step, so the scripts see this step's aim.
		foreach(Camera cam in cameras) {
			if(look.HasValue) {
				cam.transform.rotation = Quaternion.LookRotation(look.Value - cam.transform.position);
			}
		}
		// ScrollDown becomes a scroll of -0.1 for the step. Every other word must be a KeyCode
		// name, or Enum.Parse throws.
		Engine.Step(keys.Where(k => k != "ScrollDown").Select(Enum.Parse<KeyCode>), keys.Contains("ScrollDown") ? -0.1f : 0);
		
		// The animator controller.
		anim.Play(anim.GetBool("Fall") ? "FallBack" : anim.GetBool("HitGround") ? "WakeUp" : anim.GetBool("Topout") ? "Topout" : anim.GetFloat("Speed") > 0.1f ? "WalkRun" : "Idle");
	}
	
	string Report() {
		// The highlighted hold is the first whose colour equals its hiliteColor field by field.
		// Holds start white, the Material stub's default.
		ClimbingHold hilited = holds.FirstOrDefault(h => h.renderer.material.color.Equals(h.hiliteColor));
		string report = string.Format("{0} at {1} time {2} hands {3:0.000} {4:0.000} arms {5:0.000} {6:0.000} HUD {7} lamp {8} breath {9:0.00} {10:0.00} hilite {11}",
			climber.CurrentStatus, climber.transform.position, timeLabel.text, bars[0].value, bars[1].value, bars[2].value, bars[3].value,
			gui.climbUI.activeInHierarchy ? "on" : "off", headLamp.enabled ? "on" : "off", climber.audio.pitch, climber.audio.volume,
			hilited ? hilited.gameObject.name : "none");
		// The score line is printed only in the report where its text changes.
		if(topoutScore.text != score) {
			score = topoutScore.text;
			report += "\n" + score;
		}
		return report;
	}
}
