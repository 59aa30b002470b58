using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The example's scene, played through the engine stand-in's fixed steps with the player's keys.
public class ClimbTests {
	static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f) {
		Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", got " + actual);
	}
	
	static Vector3 Hand(string name) {
		return GameObject.Find(name).transform.position;
	}
	
	// Walks into the trigger at the wall's foot (at z 2.72) and lets the hands settle on their first holds.
	static Scene Climb(Scene s) {
		s.Run("look 0 1.6 10");
		s.Run("35 W LeftShift");
		s.Run("60");
		return s;
	}
	
	// Aims at a hold (1 to 8, up the wall) and presses the keys for one step.
	static void Grab(Scene s, int hold, string keys) {
		Vector3 p = s.holds[hold - 1].transform.position;
		s.Run(FormattableString.Invariant($"look {p.x} {p.y} {p.z}"));
		s.Run("1 " + keys);
		s.Run("50");
	}
	
	static string ClimbTxt(Scene s) {
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		foreach(string line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, "climb.txt")).Where(l => l.Length > 0 && l[0] != '#')) {
			output.WriteLine(s.Run(line));
		}
		Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
		return output.ToString();
	}
	
	[Fact]
	public void StartsWalkingAtTheStartAndResetPutsItBack() {
		Scene s = new Scene(false);
		s.Run("10 W");
		Assert.Equal(Status.Walking, s.climber.CurrentStatus);
		Assert.False(s.gui.climbUI.activeInHierarchy);
		Assert.Equal(string.Empty, s.topoutScore.text);
		Near(new Vector3(0, 0, 0.2f), s.climber.transform.position, 0.01f);
		s.climber.ResetClimber();
		Near(Vector3.zero, s.climber.transform.position, 0.001f);
	}
	
	[Fact]
	public void WalksAtFourUnitsASecondWithShiftAndTurnsToTheView() {
		Scene s = new Scene(false);
		s.Run("look 0 1.6 10");
		s.Run("25 W LeftShift");
		Near(new Vector3(0, 0, 2), s.climber.transform.position, 0.01f);
		s.Run("1 A");
		Assert.Equal(-1, s.anim.GetFloat("Direction"));
		s.Run("look 10 1.6 2");
		s.Run("50 W");
		Assert.True(s.climber.transform.forward.x > 0.9f);
	}
	
	[Fact]
	public void WalkingIntoTheWallsFootStartsAClimbOnTheNearestHolds() {
		Scene s = new Scene(false);
		s.Run("look 1 1.6 10");
		s.Run("35 W LeftShift");
		s.Run("60");
		Assert.Equal(Status.Climbing, s.climber.CurrentStatus);
		Assert.True(s.gui.climbUI.activeInHierarchy);
		Assert.Equal("0:01", s.timeLabel.text);
		Near(Vector3.forward, s.climber.transform.forward, 0.01f);
		// The left hand on the first hold; the right on bare rock straight ahead of its shoulder, as the climber came
		// in at an angle: no hold on its side is in reach.
		Near(new Vector3(-0.3f, 1, 3.85f), Hand("HandL"));
		Near(new Vector3(0.54f, 1.4f, 3.9f), Hand("HandR"));
	}
	
	[Fact]
	public void HandsTakeTheHoldsInViewAndTheBodyFollowsUp() {
		Scene s = Climb(new Scene(false));
		float start = s.climber.transform.position.y;
		SpringJoint left = GameObject.Find("ShoulderL").GetComponent<SpringJoint>(), right = GameObject.Find("ShoulderR").GetComponent<SpringJoint>();
		Grab(s, 2, "D");
		Grab(s, 3, "A");
		Near(new Vector3(-0.3f, 2, 3.8f), Hand("HandL"));
		Near(new Vector3(0.3f, 1.5f, 3.8f), Hand("HandR"));
		Assert.True(s.climber.transform.position.y > start + 0.4f);
		Assert.True(left.spring < 800 && left.spring > right.spring && right.spring == 300);
		s.Run("1 E");
		Assert.Equal(800, right.spring);
	}
	
	[Fact]
	public void LettingGoFreesTheHandWhileTheOtherHoldsButNotOtherwise() {
		Scene s = Climb(new Scene(false));
		Grab(s, 2, "D");
		Grab(s, 3, "A");
		float held = s.bars[0].value;
		// A hand let go of recovers once its weight has eased off.
		Grab(s, 3, "A S");
		s.Run("50");
		Assert.True(s.bars[0].value > held);
		// The left hand is free, so the right may not let go: both free would fall.
		Grab(s, 2, "D S");
		Assert.Equal(Status.Climbing, s.climber.CurrentStatus);
	}
	
	[Fact]
	public void HoldsDrainTheHandsAndArmsByDifficultyAndTheBreathingFollows() {
		Scene s = Climb(new Scene(false));
		Grab(s, 2, "D");
		float hand = s.bars[1].value, arm = s.bars[3].value;
		s.Run("50");
		// Difficulty 4 drains 2^4 × 0.0001 a step, the arm a fifth of it; the left hand stays on its difficulty-1 hold.
		Assert.Equal(hand - 50 * 0.0016f, s.bars[1].value, 4);
		Assert.Equal(arm - 50 * 0.00032f, s.bars[3].value, 4);
		Assert.Equal(1, s.bars[0].value);
		float average = (1 + s.bars[1].value) / 2;
		Assert.Equal(2 - average, s.climber.audio.pitch, 4);
		Assert.Equal(0.3f * (1 - average), s.climber.audio.volume, 4);
	}
	
	[Fact]
	public void ADifficultyOneHoldRestoresGripAndAHoldOutOfReachIsIgnored() {
		Scene s = Climb(new Scene(false));
		Grab(s, 2, "D");
		Grab(s, 3, "A");
		Grab(s, 7, "A");
		Near(new Vector3(-0.3f, 2, 3.8f), Hand("HandL"));
		float tired = s.bars[0].value;
		Grab(s, 5, "A");
		Assert.True(s.bars[0].value > tired);
	}
	
	// Hangs by the right hand on a difficulty-4 hold till it gives out.
	static void Fall(Scene s) {
		Climb(s);
		Grab(s, 2, "D");
		Grab(s, 1, "A S");
		for(int i = 0; i < 800 && s.climber.CurrentStatus == Status.Climbing; i++) {
			s.Run("1");
		}
	}
	
	[Fact]
	public void AnExhaustedHandFallsAndTheClimberGetsUpAgain() {
		Scene s = new Scene(false);
		Fall(s);
		Assert.Equal(Status.Falling, s.climber.CurrentStatus);
		Assert.False(s.gui.climbUI.activeInHierarchy);
		Assert.Null(GameObject.Find("Spine"));
		// The glide back passes through the trigger at the wall's foot, which starts no climb but from Walking.
		List<Status> seen = new List<Status>();
		for(int i = 0; i < 40; i++) {
			seen.Add(Enum.Parse<Status>(s.Run("1").Split(' ')[0]));
		}
		Assert.Equal(new[] { Status.Falling, Status.Recovering, Status.Walking }, seen.Distinct());
		Near(new Vector3(0, 0, 1.72f), s.climber.transform.position);
		// Each fall costs 100 / 8 points: 836 over 5.4 s for 6 m.
		Assert.Contains("FALLS: 1\nPOINTS: 928", ClimbTxt(s));
		// A new climb counts only its own falls, once the topout has ended and the climber is back down from the top
		// (the stand-in has no gravity) or reset.
		s.Run("30");
		s.climber.transform.position = Vector3.zero;
		Assert.Contains("FALLS: 0", ClimbTxt(s));
		s.climber.ResetClimber();
		Fall(s);
		s.Run("40");
		s.climber.ResetClimber();
		Assert.Contains("FALLS: 0", ClimbTxt(s));
	}
	
	[Fact]
	public void ReachingTheTopScoresAndStandsOnTop() {
		Scene s = new Scene(false);
		string output = ClimbTxt(s);
		// Rating 8, 6 m and no fall give 848 points, divided by 4.9 s over 6 m.
		Assert.Contains("[FF0000]CLIMB COMPLETE![FFFFFF]\nTIME: 0:04\nHeight: 6M\nFALLS: 0\nPOINTS: 1038", output);
		Assert.Contains("Topout at", output);
		Assert.Equal(Status.Walking, s.climber.CurrentStatus);
		Assert.False(s.gui.climbUI.activeInHierarchy);
		Near(new Vector3(0, 5, 4.5f), s.climber.transform.position);
		s.climber.ResetClimber();
		Assert.Equal(string.Empty, s.topoutScore.text);
	}
	
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TheClimbIsPostedAsAGuestOnlyWhenFacebookIsEnabled(bool enabled) {
		Scene s = new Scene(false);
		s.facebook.enabled = enabled;
		string output = ClimbTxt(s);
		Assert.Equal(enabled, output.Contains("Feed post: http://apps.facebook.com/soloclimbing/?challenge_brag=guest"));
		Assert.Equal(enabled, output.Contains("Rating: 5.8 (Intermediate)\nHeight: 6 meters\nTime: 0:05 \nFalls: 0\nPoints Earned: 1038"));
	}
	
	[Theory]
	[InlineData(5, "5.5 (Beginner)")]
	[InlineData(6, "5.6 (Intermediate)")]
	[InlineData(9, "5.9 (Intermediate)")]
	[InlineData(10, "5.10 (Expert)")]
	public void TheRatingNamesItsGrade(int rating, string grade) {
		Scene s = new Scene(false);
		s.topout.climbRating = rating;
		Assert.Contains("Rating: " + grade, ClimbTxt(s));
	}
	
	[Fact]
	public void TheViewHighlightsTheHoldAndTheHeadLooksAtTheRock() {
		Scene s = Climb(new Scene(false));
		s.Run("look 0.3 1.5 3.95");
		s.Run("1");
		Assert.Equal(new[] { true, false }, new[] { 1, 2 }.Select(i => s.holds[i].renderer.material.color.Equals(Color.yellow)));
		Near(new Vector3(0.3f, 1.5f, 4), s.lookTarget.position, 0.1f);
		Assert.Equal(1, s.anim.lookAtWeight);
		Near(s.lookTarget.position, s.anim.lookAtPosition, 0.001f);
		s.Run("look -0.3 2 3.95");
		s.Run("1");
		Assert.Equal(new[] { false, true }, new[] { 1, 2 }.Select(i => s.holds[i].renderer.material.color.Equals(Color.yellow)));
	}
	
	[Fact]
	public void FTogglesTheHeadlampWalkingAndClimbing() {
		Scene s = new Scene(false);
		s.Run("1 F");
		s.Run("1 F");
		Assert.False(s.headLamp.enabled);
		Climb(s);
		s.Run("1 F");
		Assert.True(s.headLamp.enabled);
		// A press in a frame with two fixed steps switches the lamp once.
		s.Run("1");
		Engine.Step(new[] { KeyCode.F }, 0, 2);
		Assert.False(s.headLamp.enabled);
	}
	
	[Fact]
	public void OculusModeAimsEachHandWithItsEyeAndTurnsByDirection() {
		Scene s = Climb(new Scene(true));
		s.look = null;
		Camera main = s.cameras[0], left = s.cameras[1], right = s.cameras[2];
		main.transform.rotation = left.transform.rotation = Quaternion.LookRotation(new Vector3(0, 3, 4) - main.transform.position);
		right.transform.rotation = Quaternion.LookRotation(s.holds[1].transform.position - right.transform.position);
		s.Run("1 D");
		s.Run("50");
		Near(new Vector3(0.3f, 1.5f, 3.8f), Hand("HandR"));
		left.transform.rotation = Quaternion.LookRotation(s.holds[2].transform.position - left.transform.position);
		right.transform.rotation = main.transform.rotation;
		s.Run("1 A");
		s.Run("50");
		Near(new Vector3(-0.3f, 2, 3.8f), Hand("HandL"));
		Assert.Equal(0, s.anim.lookAtWeight);
		
		Scene walk = new Scene(true);
		walk.Run("45 D");
		Near(Vector3.right, walk.climber.transform.forward, 0.01f);
	}
}
