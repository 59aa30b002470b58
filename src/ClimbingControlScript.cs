/*
 * Drives a climber character through walking, climbing, falling, recovering and topping out, with
 * the current phase held in currentStatus. StartClimbing spawns a separate physics rig and gives
 * the hands and feet HoldTarget goals. Each fixed step then moves the body to the rig's spine
 * while raycasts keep it off the rock. OnAnimatorIK tweens the rig limbs toward those targets and
 * feeds the rig positions into the Animator's IK goals. UpdateFatigue drains grip by hold
 * difficulty, and when neither hand keeps full weight the climber falls back toward where the
 * climb began. OnAnimatorMove caches the animator state that FixedUpdate reads to clear one-shot
 * animator flags and advance the status.
 */
using UnityEngine;
using System;
using System.Collections;

[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Animator))]
public class ClimbingControlScript : MonoBehaviour {
	public Status CurrentStatus {
		get {
			return currentStatus;
		}
	}
	
	/// <summary>
	/// Read by FixedUpdate, OnAnimatorIK and OnAnimatorMove to choose behaviour; only methods of
	/// this class assign it.
	/// </summary>
	private Status currentStatus;
	
	// Gameplay-related stuff
	private UISlider leftArmPowerBar;
	private UISlider rightArmPowerBar;
	
	private UISlider leftHoldBar;
	private UISlider rightHoldBar;
	
	private UILabel timeLabel;
	private UILabel topoutScore;
	
	/// <summary>
	/// Arm power is refilled to 1 by StartClimbing, only decreases during a climb, and caps the
	/// matching hand power in UpdateFatigue.
	/// </summary>
	private float leftArmPower = 1;
	private float rightArmPower = 1;
	
	/// <summary>
	/// Grip on the current hold; it drains on hard holds and refills while the hand is off the
	/// rock, and at zero the hand lets go.
	/// </summary>
	private float leftHandPower = 1;
	private float rightHandPower = 1;
	
	/// <summary>
	/// Seconds spent in the current climb, summed from fixed steps; it feeds the time label and the
	/// topout score.
	/// </summary>
	private float climbingTime;
	
	// Rig weights
	[NonSerialized]
	public float lookWeight;
	/// <summary>
	/// IK weights in 0..1; the hand weights also act as the holding signal, since a hand counts as
	/// gripping only at exactly 1.
	/// </summary>
	private float leftWeight;
	private float rightWeight;
	private float leftFootWeight;
	private float rightFootWeight;
	
	[NonSerialized]
	public Transform lookTarget;
	
	private Light headLamp;
	
	private float animSpeed = 1.1f;
	public Transform leftShoulder;
	public Transform rightShoulder;
	public Transform pelvis;
	
	/// <summary>
	/// Instantiated by ToggleRig; it needs children named Spine, HandL, HandR, FootL, FootR,
	/// ShoulderL and ShoulderR, with SpringJoints on the shoulders.
	/// </summary>
	[SerializeField]
	private GameObject rigPrefab;
	
	// IK Rig members
	private Transform climbingRig;
	private Transform rigRoot;
	
	private Transform rigLeftHand;
	private Transform rigRightHand;
	
	private Transform rigLeftFoot;
	private Transform rigRightFoot;
	
	private Transform rigLeftShoulder;
	private Transform rigRightShoulder;
	
	/// <summary>
	/// A HoldTarget whose point is Vector3.zero is treated as empty throughout this class.
	/// </summary>
	private HoldTarget leftTarget;
	private HoldTarget rightTarget;
	
	private HoldTarget leftFootTarget;
	private HoldTarget rightFootTarget;
	
	private Transform currentLookTarget;
	
	/// <summary>
	/// Set in Start from the x scale, so at scale 1 arms reach 1.2 and legs reach 0.6.
	/// </summary>
	private float armReach;
	private float legReach;
	
	private int numFalls;
	
	/// <summary>
	/// Altitude when the climb began, used for the climbed height in Topout.
	/// </summary>
	private float climbStartAltitude;
	/// <summary>
	/// One unit behind the climber when the climb began; a fall moves the body back here, and
	/// landing is detected near it.
	/// </summary>
	private Vector3 climbStartPosition;
	
	// animator stuff
	private Animator anim;
	/// <summary>
	/// Written in OnAnimatorMove and read in FixedUpdate, so FixedUpdate sees the state from the
	/// last animator update.
	/// </summary>
	private AnimatorStateInfo currentBaseState, layer2CurrentState;
	
	// Our IK-able masks
	private LayerMask holdsMask;
	private LayerMask rockMask;
	
	/// <summary>
	/// Full-path hashes compared with currentBaseState.nameHash; they must match the base-layer
	/// state names in the controller.
	/// </summary>
	private static int idleState = Animator.StringToHash("Base Layer.Idle");
	private static int locoState = Animator.StringToHash("Base Layer.WalkRun");
	private static int jumpState = Animator.StringToHash("Base Layer.Jump");
	private static int jumpDownState = Animator.StringToHash("Base Layer.JumpDown");
	private static int fallState = Animator.StringToHash("Base Layer.FallBack");
	private static int topoutState = Animator.StringToHash("Base Layer.Topout");
	private static int recoverState = Animator.StringToHash("Base Layer.WakeUp");
	
	/// <summary>
	/// Shoulder spring strengths: MAX when a hand grabs or pulls, easing back toward MIN over time.
	/// </summary>
	private static float SPRING_MIN = 300;
	private static float SPRING_MAX = 800;
	
	/// <summary>
	/// Base grip drain per fixed step, scaled by 2 raised to the hold difficulty.
	/// </summary>
	private static float FATIGUE_RATE_DEFAULT = 0.0001f;
	
	private Camera oculusCamLeft;
	private Camera oculusCamRight;
	
	private Vector3 startPos;
	
	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator>();
		anim.speed = animSpeed;
		
		holdsMask = LayerMaskExtensions.Create("Grabbable");
		rockMask = LayerMaskExtensions.Create("Climbable");
		
		headLamp = GameObject.Find("Headlamp").GetComponent<Light>();
		leftArmPowerBar = GameObject.Find("LeftHandPower").GetComponent<UISlider>();
		rightArmPowerBar = GameObject.Find("RightHandPower").GetComponent<UISlider>();
		leftHoldBar = GameObject.Find("LeftHoldPower").GetComponent<UISlider>();
		rightHoldBar = GameObject.Find("RightHoldPower").GetComponent<UISlider>();
		
		timeLabel = GameObject.Find("TimeLabel").GetComponent<UILabel>();
		topoutScore = GameObject.Find("TopoutScore").GetComponent<UILabel>();
		
		lookTarget = GameObject.Find("LookTarget").transform;
		
		armReach = 1.2f * transform.localScale.x;
		legReach = 0.6f * transform.localScale.x;
		
		if(GUIManager.instance.oculusEnabled) {
			oculusCamLeft = GameObject.Find("CameraLeft").GetComponent<Camera>();
			oculusCamRight = GameObject.Find("CameraRight").GetComponent<Camera>();
		}
		
		// Saved so ResetClimber can return the climber here.
		startPos = transform.position;
		
		ResetClimber();
	}
	
	/// <summary>
	/// Returns the climber to the start spot and clears the fall count and score text; the
	/// non-climbing branch of FixedUpdate turns physics back on once the status is Walking.
	/// </summary>
	public void ResetClimber() {
		transform.position = startPos;
		
		GUIManager.instance.ToggleClimbUI(false);
		
		topoutScore.text = string.Empty;
		numFalls = 0;
		currentStatus = Status.Walking;
	}
	
	/// <summary>
	/// Acts only while walking, so calls during a climb are ignored.
	/// </summary>
	private void StartClimbing(GameObject trigger) {
		if(currentStatus == Status.Walking) {
			// Stored one unit back from the wall, so a fall ends away from the rock face.
			climbStartPosition = transform.position - transform.forward;
			
			// Turns over 0.3 s to face the same way as the trigger.
			Go.to(transform, 0.3f, new GoTweenConfig().rotation(Quaternion.LookRotation(trigger.transform.forward), false).setEaseType(GoEaseType.BackInOut));
			
			leftHandPower = rightHandPower = leftArmPower = rightArmPower = 1;
			
			// Targets are cleared before the rig is placed; GrabClosestHolds then fills only the
			// hand targets, so the feet start empty.
			ResetTargets();
			ToggleRig(true);
			
			GrabClosestHolds();
			
			anim.SetFloat("Speed", 0);
			anim.SetFloat("Direction", 0);
			
			// The body is moved by hand from the rig each step, so its own collider and physics
			// are switched off.
			transform.collider.enabled = false;
			rigidbody.isKinematic = true;
			rigidbody.useGravity = false;
			
			lookWeight = 1;
			leftWeight = 1;
			rightWeight = 1;
			leftFootWeight = 1;
			rightFootWeight = 1;
			
			climbingTime = 0;
			climbStartAltitude = transform.position.y;
			
			currentStatus = Status.Climbing;
			
			GUIManager.instance.ToggleClimbUI(true);
		}
	}
	
	/// <summary>
	/// Turning on reuses an existing rig or spawns one, then looks up its parts. Turning off stops
	/// the limb tweens, destroys the rig and silences the strain sound.
	/// </summary>
	private void ToggleRig(bool rigOn) {
		if(rigOn) {
			if(climbingRig == null) {
				climbingRig = ((GameObject)Instantiate(rigPrefab)).transform;
			}	
			
			// The child lookups run again even when the rig already exists, and then the rig is
			// snapped to the climber's pose.
			rigRoot = climbingRig.FindChild("Spine");
			
			rigLeftHand = climbingRig.FindChild("HandL");
			rigRightHand = climbingRig.FindChild("HandR");
			
			rigLeftFoot = climbingRig.FindChild("FootL");
			rigRightFoot = climbingRig.FindChild("FootR");
			
			rigLeftShoulder = climbingRig.FindChild("ShoulderL");
			rigRightShoulder = climbingRig.FindChild("ShoulderR");
			
			climbingRig.position = transform.position;
			climbingRig.rotation = transform.rotation;
		} else if(climbingRig != null) {
			// The limb tweens are stopped before the rig is destroyed, so no tween keeps writing
			// to destroyed transforms.
			Go.killAllTweensWithTarget(rigLeftHand);
			Go.killAllTweensWithTarget(rigRightHand);
			Go.killAllTweensWithTarget(rigLeftFoot);
			Go.killAllTweensWithTarget(rigRightFoot);
			
			Destroy(climbingRig.gameObject);
			climbingRig = null;
			
			// Resets the strain sound, which UpdateFatigue drives from hand power.
			audio.pitch = 1;
			audio.volume = 0;
		}
	}
	
	private void OnCollisionEnter(Collision coll) {
		if(currentStatus == Status.Falling) {
		}
	}
	
	/// <summary>
	/// Counts the fall, hides the climbing UI and raises the Fall flag, which FixedUpdate clears
	/// once the animator reaches the fall state; the turn keeps only the horizontal facing, so the
	/// body stands upright.
	/// </summary>
	private void DoFall() {
		numFalls++;
				
		GUIManager.instance.ToggleClimbUI(false);
		
		currentStatus = Status.Falling;
		anim.SetBool("Fall", true);
		
		ResetTargets();
		ToggleRig(false);
		
		Vector3 lookDir = transform.forward;
		lookDir.y = 0;
		Go.to(transform, 0.3f, new GoTweenConfig().rotation(Quaternion.LookRotation(lookDir), false).setEaseType(GoEaseType.BackInOut));
	}
	
	/// <summary>
	/// A coroutine that scores the climb and shows the result. After half a second it plays the
	/// topout move, and 1.2 s later it returns to walking.
	/// </summary>
	public IEnumerator Topout(Transform topout) {
		TopoutTrigger topoutTarget = topout.GetComponent<TopoutTrigger>();
		
		int altitudeMultiplier = 2;
		// The height is floored to whole units and then doubled: a rise of 10.6 gives 20.
		int altitudeClimbed = altitudeMultiplier * Mathf.FloorToInt(transform.position.y - climbStartAltitude);
		
		string rating;
		
		// Ratings below 6 read Beginner, 6 to 9 read Intermediate, and 10 or above read Expert.
		if(topoutTarget.climbRating < 6) {
			rating = "Beginner";
		} else if(topoutTarget.climbRating < 10) {
			rating = "Intermediate";
		} else {
			rating = "Expert";
		}
		
		// With rating 8 and 20 units climbed this gives 800 + 160 = 960 before the fall penalty.
		int pointsAwarded = 100 * topoutTarget.climbRating;
		pointsAwarded += (topoutTarget.climbRating * altitudeClimbed);
		// 100 / climbRating is integer division, so rating 8 costs 12 points per fall; one fall
		// leaves 948.
		pointsAwarded -= (numFalls * (100 / topoutTarget.climbRating));
		// Divides by seconds per climbed unit: 948 points after 60 s over 20 units becomes 948 / 3
		// = 316.
		pointsAwarded = Mathf.FloorToInt(pointsAwarded / (climbingTime / altitudeClimbed));
		
		if(pointsAwarded < 0) { 
			pointsAwarded = 0;
		}
		
		topoutScore.text = "[FF0000]CLIMB COMPLETE![FFFFFF]\nTIME: " + timeLabel.text + "\nHeight: " + altitudeClimbed + "M" + "\nFALLS: " + numFalls + "\nPOINTS: " + pointsAwarded;
		
		yield return new WaitForSeconds(0.5f);
		
		GUIManager.instance.ToggleClimbUI(false);
		
		anim.SetBool("Topout", true);
		
		ToggleRig(false);
		
		currentStatus = Status.Topout;
		
		// Flattened to the ground plane, so the turn is only around the vertical axis.
		Vector3 topoutDir = (topout.position - transform.position);
		topoutDir.y = 0;
		
		Go.to(transform, 0.3f, new GoTweenConfig().rotation(Quaternion.LookRotation(topoutDir), false).setEaseType(GoEaseType.BackInOut));
		// Moves to one unit above the topout target over 1 s, after the rig is already gone.
		Go.to(transform, 1, new GoTweenConfig().position(topoutTarget.transform.position + Vector3.up, false).setEaseType(GoEaseType.SineInOut));
		
		yield return new WaitForSeconds(1.2f);
		
		currentStatus = Status.Walking;
		
		// The summary is posted only when the singleton exists and is enabled; the link carries
		// the user id when logged in, and guest otherwise.
		var fb = Singleton<FacebookManager>.Instance;
		
		if(fb && fb.enabled) {
			var fbMessage = "I just climbed White Knight in Solo!\nRating: 5." + topoutTarget.climbRating + " (" + rating + ")\nHeight: " + altitudeClimbed + " meters\nTime: " + timeLabel.text +" \nFalls: " + numFalls + "\nPoints Earned: " + pointsAwarded;
		
			FB.Feed(string.Empty, "http://apps.facebook.com/soloclimbing/?challenge_brag=" + (FB.IsLoggedIn ? FB.UserId : "guest"), "Play Solo and try to beat my climb!",
				fbMessage, string.Empty, "http://www.studio.example/solo/images/icon256.jpg", string.Empty, string.Empty, string.Empty, string.Empty, null, null);
		}
		
		// The falls counted belong to this climb, so the next one starts without them.
		numFalls = 0;
	}
	
	// Key presses are read once per frame here; FixedUpdate may run zero or several times in a frame.
	void Update () {
		if(Input.GetKeyDown(KeyCode.F)) {
			headLamp.enabled = !headLamp.enabled;
		}
	}
	
	/// <summary>
	/// Runs the per-status logic each physics step; the first three checks make the animator bools
	/// one-shot pulses by clearing each one as soon as its state is entered.
	/// </summary>
	void FixedUpdate () {
		if(currentBaseState.nameHash == fallState) {
			anim.SetBool("Fall", false);
		}
		
		if(currentBaseState.nameHash == topoutState) {
			anim.SetBool("Topout", false);
		}
		
		// Reaching the wake-up state sets the status to Recovering, whatever it was before.
		if(currentBaseState.nameHash == recoverState) {
			anim.SetBool("HitGround", false);
			currentStatus = Status.Recovering;
		}
		
		if(currentStatus == Status.Climbing) {
			// Inside FixedUpdate, Time.deltaTime is the fixed step; 75.4 s shows as 1:15.
			climbingTime += Time.deltaTime;
			
			TimeSpan t = TimeSpan.FromSeconds(climbingTime);
			timeLabel.text = string.Format ("{0:0}:{1:00}", t.Minutes, t.Seconds);
			
			// The body follows the spine of the physics rig.
			transform.position = rigRoot.position;
			
			float pushOff = 0.05f;
			
			RaycastHit hit = new RaycastHit();
			
			// The ray starts 2 units behind the head lamp, so it still hits rock the head has sunk
			// into. pushOff is 2.1 minus the hit distance, and at least 0.05: a hit at 1.9 pushes
			// 0.2 along the normal, and a hit at 2.05 or farther pushes 0.05.
			Vector3 hP = headLamp.transform.position - transform.forward * 2;
			Ray hR = new Ray(hP, transform.forward);
			
			if(Physics.Raycast(hR, out hit, 10, rockMask)) {
				Debug.DrawRay(hit.point, hit.normal, Color.cyan);
				pushOff = Mathf.Max(0.05f, 2.1f - Vector3.Distance(hit.point, hP));
				
				if(pushOff > 0) {
					transform.position += hit.normal * pushOff;
				}
				
				Vector3 rockNormal = -hit.normal;
								
				Quaternion rockFacing = Quaternion.LookRotation(rockNormal, Vector3.up);
				Vector3 climberAngles = rockFacing.eulerAngles;
				Vector3 climberRotation = transform.rotation.eulerAngles;
				 
				// Only pitch comes from the rock surface; yaw and roll keep the climber's own
				// values, eased at one times deltaTime per step.
				climberRotation.x = climberAngles.x;
				Quaternion normalRot = Quaternion.Euler(climberRotation);
				
				transform.rotation = Quaternion.Lerp(transform.rotation, normalRot, Time.deltaTime * 1);
			}
			
			// Aims from the screen centre; with the headset enabled, each hand uses its own eye
			// camera.
			Camera cam = Camera.main;
			
			if(Input.GetKey(KeyCode.A) || Input.GetMouseButton(0)) {
				if(GUIManager.instance.oculusEnabled) {
					cam = oculusCamLeft;
				}
				
				hR = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
				
				// A sphere cast of radius 0.1 and length 5 finds holds, and one is taken only if
				// the hit lies within arm reach of the left shoulder.
				if(Physics.SphereCast(hR, 0.1f, out hit, 5.0f, holdsMask)) {
					Debug.DrawRay(hit.point, hit.normal);
					
					if(Vector3.Distance(hit.point, leftShoulder.position) < armReach) {
						// The grab point moves to the hold's pivot, 0.05 along its forward,
						// instead of the surface hit.
						hit.point = hit.transform.position + (hit.transform.forward * 0.05f);
						leftTarget.SetProps(hit);
						
						// The grabbing arm pulls hard while the other arm relaxes.
						rigLeftShoulder.GetComponent<SpringJoint>().spring = SPRING_MAX;
						rigRightShoulder.GetComponent<SpringJoint>().spring = SPRING_MIN;
					}
					
					// Letting go with S works only on the hold this hand already has, and only
					// while the other hand is at full weight, so the drop alone does not meet the
					// fall test in UpdateFatigue.
					if(rightWeight == 1 && hit.transform == leftTarget.transform && Input.GetKey(KeyCode.S)) {
						DropHold("left");
					}
				}
			}
			
			if(Input.GetKey(KeyCode.D) || Input.GetMouseButton(1)) {
				if(GUIManager.instance.oculusEnabled) {
					cam = oculusCamRight;
				}
				
				hR = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
				
				if(Physics.SphereCast(hR, 0.1f, out hit, 5.0f, holdsMask)) {
					if(Vector3.Distance(hit.point, rightShoulder.position) < armReach) {
						hit.point = hit.transform.position + (hit.transform.forward * 0.05f);
						rightTarget.SetProps(hit);
						
						rigRightShoulder.GetComponent<SpringJoint>().spring = SPRING_MAX;
						rigLeftShoulder.GetComponent<SpringJoint>().spring = SPRING_MIN;
					}
					
					if(leftWeight == 1 && hit.transform == rightTarget.transform && Input.GetKey(KeyCode.S)) {
						DropHold("right");
					}
				}
			}
			
			UpdateFatigue();
			AdjustArmPower();
			
			// Foot targets are re-picked every climbing step, and the old one is kept while it
			// stays in range.
			PositionFeet();
			
			AdjustLook();
			
		} else if(currentStatus == Status.Topout) {
			if(currentBaseState.nameHash == idleState) {
			}
		} else if(currentStatus == Status.Recovering) {
			// Recovery ends once the animator is back in idle.
			if(currentBaseState.nameHash == idleState) {
				currentStatus = Status.Walking;
			}
		} else {
			// Walking and falling both land here: physics is switched back on every step and the
			// strain sound is silenced.
			audio.volume = 0;
			
			transform.collider.enabled = true;
			rigidbody.isKinematic = false;
			rigidbody.useGravity = true;
			
			lookWeight = 1;
			leftWeight = 1;
			rightWeight = 1;
			leftFootWeight = 1;
			rightFootWeight = 1;
			
			if(currentStatus == Status.Falling) {
				// Landing counts once the body is within 0.1 of the climb start position (squared
				// distance below 0.01), the point OnAnimatorMove moves it toward.
				if((Vector3.SqrMagnitude(climbStartPosition - transform.position) < 0.01)) {
					anim.SetBool("HitGround", true);
				}
				
			}
			
			if(currentStatus == Status.Walking) {
				float curDir = Input.GetAxis("Horizontal");
				float curSpeed = Input.GetAxis("Vertical");
				
				// Shift doubles the input, so full forward becomes Speed 2, which OnAnimatorMove
				// doubles again.
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
					curSpeed *= 2;
				}
				
				anim.SetFloat("Speed", curSpeed);
				anim.SetFloat("Direction", curDir);
			}
		}
	}
	
	/// <summary>
	/// Each climbing step updates grip and arm power from hold difficulty and refreshes the bars.
	/// It eases each hand's IK weight toward 1 for a held target or 0 for none, then sets the
	/// strain sound. It starts a fall when neither hand is at full weight.
	/// </summary>
	private void UpdateFatigue() {
		float leftDrain = 0;
		float rightDrain = 0;
		
		// A released hand snaps to zero weight and regains 0.003 grip per step while below 1.
		if(leftWeight <= 0.01f) {
			leftWeight = 0;
			
			if(leftHandPower < 1) {
				leftDrain = -FATIGUE_RATE_DEFAULT * 30;
			}
		} else {
			if(leftHandPower > 0) {
				if(leftTarget.transform && leftTarget.transform.GetComponent<ClimbingHold>()) {
					int holdDiff = leftTarget.transform.GetComponent<ClimbingHold>().Difficulty;
					
					// Drain doubles with each difficulty step: difficulty 3 gives 0.0008 per step,
					// while difficulty 1 flips the sign, so those holds restore 0.0002 per step.
					leftDrain = FATIGUE_RATE_DEFAULT * Mathf.Pow(2, holdDiff);
					
					if(holdDiff == 1) {
						leftDrain *= -1;
					}
				}
			} else {
				// At zero grip the hand lets go, and its weight then fades.
				DropHold("left");
			}
		}
		
		if(rightWeight <= 0.01f) {
			rightWeight = 0;
			
			if(rightHandPower < 1) {
				rightDrain = -FATIGUE_RATE_DEFAULT * 30;
			}
		} else {
			if(rightHandPower > 0) {
				if(rightTarget.transform && rightTarget.transform.GetComponent<ClimbingHold>()) {
					int holdDiff = rightTarget.transform.GetComponent<ClimbingHold>().Difficulty;
					
					rightDrain = FATIGUE_RATE_DEFAULT * Mathf.Pow(2, holdDiff);
					
					if(holdDiff == 1) {
						rightDrain *= -1;
					}
				}
			} else {
				DropHold("right");
			}
		}
		
		leftHandPower -= leftDrain; rightHandPower -= rightDrain;
		
		// Only positive drain wears the arm, at a fifth of the grip rate, so arm power never rises
		// during a climb.
		if(leftDrain > 0 && leftWeight > 0) {
			leftArmPower -= leftDrain / 5;
		}
		
		if(rightDrain > 0 && rightWeight > 0) {
			rightArmPower -= rightDrain / 5;
		}
		
		// Capping by arm power keeps grip at or below arm power, which itself stays at or below 1.
		leftHandPower = Mathf.Min(leftHandPower, leftArmPower);
		rightHandPower = Mathf.Min(rightHandPower, rightArmPower);
		
		leftHoldBar.value = leftHandPower;
		rightHoldBar.value = rightHandPower;
		
		leftArmPowerBar.value = leftArmPower;
		rightArmPowerBar.value = rightArmPower;
		
		// Snapping near-full weights to exactly 1 makes the == 1 checks and the fall test
		// reachable, since the lerp alone never arrives at 1.
		if(leftWeight > 0.99f) {
			leftWeight = 1;
		}
		
		if(rightWeight > 0.99f) {
			rightWeight = 1;
		}
		
		// Eased at three times deltaTime per step: with a fixed step of 0.02, a weight of 1 aiming
		// at 0 becomes 0.94 after one step.
		float leftDes = leftTarget.point != Vector3.zero ? 1 : 0;
		leftWeight = Mathf.Lerp(leftWeight, leftDes, Time.deltaTime * 3f);
		
		float rightDes = rightTarget.point != Vector3.zero ? 1 : 0.0f;
		rightWeight = Mathf.Lerp(rightWeight, rightDes, Time.deltaTime * 3f);
		
		float avgHandPower = (leftHandPower + rightHandPower) / 2;
		
		// An average grip of 0.4 gives pitch 1.6 and volume 0.18.
		audio.pitch = 1 + (1 - avgHandPower);
		audio.volume = 0.3f * (1 - avgHandPower);
		
		// Both hands below full weight means neither one is gripping.
		if(leftWeight < 1 && rightWeight < 1) {
			DoFall();
		}
	}
	
	/// <summary>
	/// Any string other than "left" clears the right hand.
	/// </summary>
	private void DropHold(string theHand) {
		if(theHand == "left") {
			leftTarget = new HoldTarget();
		} else {
			rightTarget = new HoldTarget();
		}
	}
	
	/// <summary>
	/// For each hand holding a target, its shoulder spring eases toward SPRING_MIN at half of
	/// deltaTime per step. Q or E for the matching arm, or scrolling down for both arms, sets it
	/// back to SPRING_MAX.
	/// </summary>
	private void AdjustArmPower() {
		float springValue = rigLeftShoulder.GetComponent<SpringJoint>().spring;
		
		if(leftTarget.point != Vector3.zero) {		
			springValue = Mathf.Lerp(springValue, SPRING_MIN, Time.deltaTime * 0.5f);
			
			if(Input.GetKey(KeyCode.Q) || Input.GetAxis("Mouse ScrollWheel") < 0) {
				springValue = SPRING_MAX;
			}
			
			rigLeftShoulder.GetComponent<SpringJoint>().spring = springValue;
		}
		
		if(rightTarget.point != Vector3.zero) {
			springValue = rigRightShoulder.GetComponent<SpringJoint>().spring;
			springValue = Mathf.Lerp(springValue, SPRING_MIN, Time.deltaTime * 0.5f);
			
			if(Input.GetKey(KeyCode.E) || Input.GetAxis("Mouse ScrollWheel") < 0) {
				springValue = SPRING_MAX;
			}
			
			rigRightShoulder.GetComponent<SpringJoint>().spring = springValue;
		}
	}
	
	private void AdjustLook() {
		// The look-at point follows where the screen centre hits rock within 10 units, and stays
		// in place on a miss.
		Ray hitRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
		RaycastHit hit = new RaycastHit();
		
		if(Physics.Raycast(hitRay, out hit, 10.0f, rockMask)) {
			lookTarget.position = hit.point;
		}
		
		// The previous hold is unhighlighted every step before the search, so only the hold now in
		// view gets highlighted again.
		if(currentLookTarget) {
			currentLookTarget.SendMessage("Unhilite", SendMessageOptions.DontRequireReceiver);
		}
		
		if(Physics.SphereCast(hitRay, 0.1f, out hit, 5.0f, holdsMask)) {
			currentLookTarget = hit.transform;
			currentLookTarget.SendMessage("Hilite", SendMessageOptions.DontRequireReceiver);
		} else if(GUIManager.instance.oculusEnabled) {
			hitRay = oculusCamRight.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
			if(Physics.SphereCast(hitRay, 0.1f, out hit, 5.0f, holdsMask)) {
				currentLookTarget = hit.transform;
				currentLookTarget.SendMessage("Hilite", SendMessageOptions.DontRequireReceiver);
			}
		} else {
			currentLookTarget = null;
		}
		
		// Head look is set only when the headset is off.
		if(!GUIManager.instance.oculusEnabled) {
			anim.SetLookAtWeight(lookWeight);
			anim.SetLookAtPosition(lookTarget.position);
		}
	}
	
	/// <summary>
	/// For the left hand (lr 0) and then the right (lr 1), casts from the rig's spine toward the
	/// rock. It takes the first hold the overlap query returns within arm reach of the hit, on that
	/// hand's side and above the pelvis. If none qualifies, the hand grabs the bare rock ahead of
	/// its shoulder, and if that ray also misses, the target stays empty.
	/// </summary>
	private void GrabClosestHolds() {
		for(int lr = 0; lr < 2; lr++) {
			RaycastHit hit;
						
			HoldTarget closestHoldTarget = new HoldTarget();
			
			if(Physics.Raycast(rigRoot.position, transform.forward, out hit, 10, rockMask)) {
				foreach(Collider coll in Physics.OverlapSphere(hit.point, armReach, holdsMask)) {
					Vector3 localPosition = transform.InverseTransformPoint(coll.transform.position);
					// The side is judged in the climber's local space, where negative x is left.
					bool handFilter = lr == 0 && localPosition.x < 0 || lr > 0 && localPosition.x > 0;
					
					if(handFilter) {
						if(coll.transform.position.y > pelvis.position.y) {
							closestHoldTarget.SetProps(coll.transform.position, coll.transform.forward, coll.transform); break;
						}
					}
				}
			}
			
			if(closestHoldTarget.point == Vector3.zero) {
				Vector3 refVec = lr == 0 ? leftShoulder.position : rightShoulder.position;
				
				if(Physics.Raycast(refVec, transform.forward, out hit, 10, rockMask)) {
					closestHoldTarget.SetProps(hit);
				}
			}
			
			if(lr == 0) {
				leftTarget = closestHoldTarget;
			} else {
				rightTarget = closestHoldTarget;
			}
		}
		
		// Both shoulders start relaxed after the first grab.
		rigLeftShoulder.GetComponent<SpringJoint>().spring = SPRING_MIN;
		rigRightShoulder.GetComponent<SpringJoint>().spring = SPRING_MIN;
	}
	
	private void PositionFeet() {
		leftFootTarget = GetFootTarget(true);
		rightFootTarget = GetFootTarget(false);
	}
	
	/// <summary>
	/// Picks a foothold for one foot: it keeps the previous one if still valid, otherwise takes a
	/// nearby hold below the pelvis, and with none it falls back to a point on the bare rock.
	/// </summary>
	private HoldTarget GetFootTarget(bool isLeft) {
		// Footholds must sit at least 0.2 below the pelvis.
		float floorHeight = pelvis.position.y - 0.2f;
		float cullingMax = legReach * 1.5f;
		
		HoldTarget nearestHold = isLeft ? leftFootTarget : rightFootTarget;
		
		// The previous foothold is dropped if it lies farther than 1.5 leg reaches from the pelvis
		// or has risen above the floor height.
		if(nearestHold.point != Vector3.zero) {
			if((Vector3.Distance(nearestHold.point, pelvis.position) > cullingMax) || nearestHold.point.y > floorHeight) {
				nearestHold = new HoldTarget();
			}
		}
		
		foreach(Collider coll in Physics.OverlapSphere(pelvis.position, legReach, holdsMask)) {
			Vector3 localPosition = transform.InverseTransformPoint(coll.transform.position);
			bool otherSide = isLeft && localPosition.x > 0 || !isLeft && localPosition.x < 0;
			
			// Skips holds on the other side, holds above the floor height, and holds already used
			// by either foot.
			if(otherSide || coll.transform.position.y > floorHeight || leftFootTarget.transform == coll.transform || rightFootTarget.transform == coll.transform) {
				continue;
			}
			
			// Takes the first acceptable hold when none is kept, or the first one higher than the
			// kept hold, then stops looking.
			if(nearestHold.point == Vector3.zero || coll.transform.position.y > nearestHold.point.y) {
				nearestHold = new HoldTarget();
				nearestHold.transform = coll.transform;
				nearestHold.point = coll.transform.position;
				
				break;
			}
		}
		
		if(nearestHold.point == Vector3.zero) {
			// The start is down and out from the pelvis along a vector of length about 1.41,
			// scaled by legReach over a random 1.1 to 1.7. With legReach 0.6 it lies 0.5 to 0.77
			// away, and a ray forward then finds the rock.
			Vector3 refVec = pelvis.position + ((isLeft ? -transform.right : transform.right) - transform.up) * legReach / UnityEngine.Random.Range(1.1f, 1.7f);
			
			RaycastHit terrainHit;
			if(Physics.Raycast(refVec, transform.forward, out terrainHit, 10, rockMask)) {
				nearestHold.SetProps(terrainHit);
			}
		}
		
		return nearestHold;
	}

	/// <summary>
	/// While climbing, tweens each rig limb to its target over 0.5 s, then copies the rig limb
	/// positions into the Animator's IK goals using the limb weights.
	/// </summary>
	void OnAnimatorIK(int layer) {
		if(currentStatus == Status.Climbing) {
			// Tween ids 0 to 3 belong to the left hand, right hand, left foot and right foot; a
			// tween starts only when none with that id is running, so a changed target is picked
			// up after the current move ends.
			if(leftTarget.point != Vector3.zero && Go.tweensWithId(0) == null) {
				Go.to(rigLeftHand, 0.5f, new GoTweenConfig().position(leftTarget.wristPosition, false).setId(0).setEaseType(GoEaseType.QuadRecipLinear));
			}
			
			if(rightTarget.point != Vector3.zero && Go.tweensWithId(1) == null) {
				Go.to(rigRightHand, 0.5f, new GoTweenConfig().position(rightTarget.wristPosition, false).setId(1).setEaseType(GoEaseType.QuadRecipLinear));
			}
			
			if(leftFootTarget.point != Vector3.zero && Go.tweensWithId(2) == null) {
				Go.to(rigLeftFoot, 0.5f, new GoTweenConfig().position(leftFootTarget.point, false).setId(2).setEaseType(GoEaseType.QuadRecipLinear));
			}
			
			if(rightFootTarget.point != Vector3.zero && Go.tweensWithId(3) == null) {
				Go.to(rigRightFoot, 0.5f, new GoTweenConfig().position(rightFootTarget.point, false).setId(3).setEaseType(GoEaseType.QuadRecipLinear));
			}
			
			if(leftTarget.point != Vector3.zero) {
				anim.SetIKRotation(AvatarIKGoal.LeftHand, leftTarget.rotation);
			}
			
			if(rightTarget.point != Vector3.zero) {
				anim.SetIKRotation(AvatarIKGoal.RightHand, rightTarget.rotation);
			}
			
			anim.SetIKPosition(AvatarIKGoal.LeftFoot, rigLeftFoot.position);
			// The feet are turned mostly sideways, 20 percent of the way toward forward.
			Quaternion l = Quaternion.Lerp(Quaternion.LookRotation(-transform.right), Quaternion.LookRotation(transform.forward), 0.2f);
			
			anim.SetIKRotation(AvatarIKGoal.LeftFoot, l);
			
			anim.SetIKPosition(AvatarIKGoal.RightFoot, rigRightFoot.position);
			Quaternion r = Quaternion.Lerp(Quaternion.LookRotation(transform.right), Quaternion.LookRotation(transform.forward), 0.2f);
			
			anim.SetIKRotation(AvatarIKGoal.RightFoot, r);
			
			anim.SetIKPosition(AvatarIKGoal.LeftHand, rigLeftHand.position);
			anim.SetIKPosition(AvatarIKGoal.RightHand, rigRightHand.position);
			
			anim.SetIKPositionWeight(AvatarIKGoal.LeftHand, leftWeight);
			anim.SetIKRotationWeight(AvatarIKGoal.LeftHand, leftWeight);
			
			anim.SetIKPositionWeight(AvatarIKGoal.RightHand, rightWeight);
			anim.SetIKRotationWeight(AvatarIKGoal.RightHand, rightWeight);
			
			anim.SetIKPositionWeight(AvatarIKGoal.LeftFoot, leftFootWeight);
			anim.SetIKRotationWeight(AvatarIKGoal.LeftFoot, leftFootWeight);
			
			anim.SetIKPositionWeight(AvatarIKGoal.RightFoot, rightFootWeight);
			anim.SetIKRotationWeight(AvatarIKGoal.RightFoot, rightFootWeight);
		}
	}
	
	/// <summary>
	/// Replaces root motion: caches the base-layer state for FixedUpdate and moves the walker by
	/// the Speed parameter. It pulls a falling climber toward the climb start at 10 units per
	/// second.
	/// </summary>
	void OnAnimatorMove () {
		currentBaseState = anim.GetCurrentAnimatorStateInfo(0);
		
		Vector3 newPosition = Vector3.zero;
		
		float curSpeed = anim.GetFloat("Speed");
		if(currentStatus == Status.Walking) {
			// Speed above 1 comes only from shift and is doubled again: full forward with shift
			// moves 4 units per second, and without shift 1.
			if(curSpeed > 1) {
				curSpeed *= 2;
			}
			
			newPosition = Vector3.forward * curSpeed;
			newPosition = transform.TransformDirection(newPosition);
			
			// With the headset, Direction turns the body at up to 100 degrees per second;
			// otherwise a walker moving forward eases toward the camera's yaw.
			if(GUIManager.instance.oculusEnabled) {
				float curDir = anim.GetFloat("Direction");
				transform.Rotate(Vector3.up, curDir * 100 * Time.deltaTime);
			} else if(curSpeed > 0) {
				Vector3 lookAngles = Quaternion.LookRotation(Camera.main.transform.forward).eulerAngles;
				lookAngles.x = 0; lookAngles.z = 0;
				
				transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(lookAngles), 5 * Time.deltaTime);
			}
			
			transform.position += newPosition * Time.deltaTime;
		} else if(currentStatus == Status.Falling) {
			transform.position = Vector3.MoveTowards(transform.position, climbStartPosition, Time.deltaTime * 10.0f);
		}
	}
	
	/// <summary>
	/// Clears all four limb targets to the empty, zero-point state.
	/// </summary>
	private void ResetTargets() {
		leftTarget = new HoldTarget();
		rightTarget = new HoldTarget();
		
		leftFootTarget = new HoldTarget();
		rightFootTarget = new HoldTarget();
	}
}
