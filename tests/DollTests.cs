/*
 * Runs the doll in scenes that Scene.Build makes and checks the results through its events, its
 * parts, the printed console output and App.UserData. Each test makes a new instance, so the
 * console writer, the recorded lists and the scene start fresh. Launch runs a whole flight and
 * samples the doll every step, while Hit fakes a landing by sending OnCollisionEnter straight to
 * one part. Tests run one at a time because the console, Time and App.UserData are shared statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The doll's jobs, each through the scene that the example builds, then the rules they rest on.</summary>
public class DollTests
{
	/// <summary>
	/// The constructor points the shared console at this writer, so Output holds only what was
	/// printed since this instance was made.
	/// </summary>
	private readonly StringWriter _output = new StringWriter();
	/// <summary>
	/// A behaviour is added only when it differs from the last one, so the list holds the order of
	/// changes, not one entry per step.
	/// </summary>
	private readonly List<DollBehaviourType> _behaviours = new List<DollBehaviourType>();
	private readonly List<string> _hits = new List<string>();
	private Scene _scene;
	/// <summary>
	/// Set by MoveEnd and cleared by MoveStart. Launch's stop condition and the rest test read it.
	/// </summary>
	private bool _rested;
	/// <summary>
	/// The highest spine1 speed seen during Launch. The Velocity goal expects the goal value to be
	/// twice this.
	/// </summary>
	private float _topSpeed;

	public DollTests()
	{
		Console.SetOut(_output);
	}

	private string Output
	{
		get { return _output.ToString(); }
	}

	private Doll Build(string goal = "none", string additional = "")
	{
		_scene = Scene.Build(goal, additional);
		_scene.Doll.MoveEnd += () => _rested = true;
		_scene.Doll.MoveStart += () => _rested = false;
		_scene.Doll.PartHit += (part, damage) => _hits.Add(part.name);
		return _scene.Doll;
	}

	/// <summary>Records, launches, and runs until the doll and its head rest.</summary>
	private Doll Launch(float strength, string goal = "none")
	{
		var doll = Build(goal);
		// Recording starts before the push, so the replay test has the whole flight to play back.
		_scene.Game.ReplayManager.StartRecording();
		doll.StartSimulate(strength);
		Scene.Run(() =>
		{
			if (_behaviours.Count == 0 || _behaviours[_behaviours.Count - 1] != doll.Behaviour)
			{
				_behaviours.Add(doll.Behaviour);
			}

			_topSpeed = Math.Max(_topSpeed, _scene.Parts["spine1"].Rigidbody.velocity.magnitude);
			// The run stops only once MoveEnd has fired and the head has also slowed below 1.
			return _rested && _scene.Parts["head"].Rigidbody.velocity.magnitude < 1;
		});
		return doll;
	}

	private void Hit(string part, float speed)
	{
		// Physics is bypassed: the ground is the collider, the relative velocity points straight
		// down at the given speed, and the contact is at the origin.
		_scene.Parts[part].SendMessage("OnCollisionEnter", new Collision(_scene.Ground, new Vector3(0, -speed), new Vector3()));
	}

	private Color Tint(string part)
	{
		return _scene.Parts[part].GetComponent<SpriteRenderer>().color;
	}

	private bool BoneShown(string part)
	{
		return _scene.Parts[part].transform.Find("bone").gameObject.activeSelf;
	}

	private bool Welded()
	{
		// Only armLL's FixedJoint is checked, as the sign that the holders are attached to the
		// vehicle.
		return _scene.Parts["armLL"].GetComponent<FixedJoint>() != null;
	}

	[Fact]
	public void AwakeGathersThePartsUnderTheDollAndHooksTheirHits()
	{
		var doll = Build();
		Assert.Equal(14, _scene.Parts.Count);
		Assert.All(_scene.Parts.Values, part => Assert.Same(doll.transform, part.transform.parent));

		doll.StartSimulate(0);
		Hit("armLU", 30);
		Assert.Equal(new[] { "armLU" }, _hits);
	}

	[Fact]
	public void StartSimulateWeldsTheHoldersAndPushesThePartsUnderTheArrowOnce()
	{
		var doll = Build();
		doll.StartSimulate(1);
		var joint = _scene.Parts["armLL"].GetComponent<FixedJoint>();
		Assert.Same(_scene.Vehicle, joint.connectedBody);
		Assert.Equal(100, joint.breakTorque);
		Assert.Equal(new Vector3(0, -0.06f), joint.anchor);
		Assert.All(_scene.Parts.Values, part => Assert.False(part.Rigidbody.isKinematic));
		var velocity = _scene.Parts["head"].Rigidbody.velocity;
		// Strength 1 gives 600, so the head's x speed must lie between 600*0.9/4*0.25 = 33.75 and
		// 600*1.1/4*0.25 = 41.25. It must also equal its y speed.
		Assert.InRange(velocity.x, 600 * 0.9f / 4 * 0.25f, 600 * 1.1f / 4 * 0.25f);
		Assert.Equal(velocity.x, velocity.y, 3);
		// armLU gets no push, so only some of the parts are moved by the launch.
		Assert.Equal(0, _scene.Parts["armLU"].Rigidbody.velocity.magnitude);
		Assert.False(doll.ArrowEnd.gameObject.activeSelf);

		// A second start must not push again: the head's velocity is unchanged.
		doll.StartSimulate(1);
		Assert.Equal(velocity, _scene.Parts["head"].Rigidbody.velocity);
	}

	[Fact]
	public void HoldersWeldToNothingOutOfReachAndTheWeakestLaunchPushesWithMinForce()
	{
		var doll = Build();
		// With the vehicle 20 units down, nothing is welded, and strength 0 gives spine1 an x
		// speed between 50*0.9/16 = 2.8125 and 50*1.1/16 = 3.4375.
		_scene.Vehicle.transform.position = new Vector3(0, -20);
		doll.StartSimulate(0);
		Assert.False(Welded());
		Assert.InRange(_scene.Parts["spine1"].Rigidbody.velocity.x, 50 * 0.9f / 4 * 0.25f, 50 * 1.1f / 4 * 0.25f);
	}

	[Fact]
	public void SetPosePutsEachPartWhereThePoseSays()
	{
		var doll = Build();
		doll.SetPose(new DollPose { PartNames = new[] { "head" }, Positions = new[] { new Vector3(1, 2) }, Angles = new[] { 30f } });
		Assert.Equal(new Vector3(1, 2), _scene.Parts["head"].transform.localPosition);
		Assert.Equal(30, _scene.Parts["head"].transform.localEulerAngles.z);
	}

	[Fact]
	public void SetBehaviourDrivesTheJointSprings()
	{
		var doll = Build();
		var arm = _scene.Parts["armLU"];
		var joint = arm.GetComponent<HingeJoint>();
		doll.SetBehaviour(DollBehaviourType.Defence);
		Assert.Equal(25, joint.spring.targetPosition);

		doll.SetBehaviour(DollBehaviourType.Fly);
		// Fly first aims the arm at 90, then at -30 once 0.6 s have passed.
		Assert.Equal(90, joint.spring.targetPosition);
		Scene.Run(() => Time.time > 0.6f);
		Assert.Equal(-30, joint.spring.targetPosition);

		// OnVehicle holds the arm's current angle, so setting it to 40 first makes 40 the target.
		arm.transform.localEulerAngles = new Vector3(0, 0, 40);
		doll.SetBehaviour(DollBehaviourType.OnVehicle);
		Assert.Equal(40, joint.spring.targetPosition);

		doll.SetBehaviour(DollBehaviourType.Relax);
		Scene.Run(() => Time.time > 1.2f);
		Assert.Equal(5, joint.spring.spring);
		Assert.Equal(0, joint.spring.targetPosition);

		// With behaviours off, Defence leaves the spring at 5. A SetSpring call with two springs
		// but one angle prints a "Springs count" message and changes nothing.
		doll.IsUseBehaviour = false;
		doll.SetBehaviour(DollBehaviourType.Defence);
		arm.SetSpring(new JointSpring[2], new float[1]);
		Assert.Equal(5, joint.spring.spring);
		Assert.Contains("Springs count", Output);
	}

	[Fact]
	public void EachStepChoosesTheBehaviourFromTheFlight()
	{
		Launch(0.9f);
		// The full sequence for a 0.9 launch, from standing to resting again.
		Assert.Equal(new[] { DollBehaviourType.Relax, DollBehaviourType.OnVehicle, DollBehaviourType.Fly, DollBehaviourType.Defence, DollBehaviourType.Relax }, _behaviours);
	}

	[Fact]
	public void ABrokenHeadRelaxesTheDollInFlightAndLetsTheHoldersGo()
	{
		var doll = Build();
		doll.StartSimulate(0.9f);
		Scene.Run(() => doll.Behaviour == DollBehaviourType.Fly);
		Assert.True(Welded());
		// A hard head hit in flight drops the weld at once and turns Fly into Relax.
		Hit("head", 100);
		Assert.False(Welded());
		Scene.Run(() => doll.Behaviour != DollBehaviourType.Fly);
		Assert.Equal(DollBehaviourType.Relax, doll.Behaviour);
	}

	[Theory]
	[InlineData("Air")]
	[InlineData("Flips")]
	[InlineData("Velocity")]
	public void AirTimeAndFlipsScoreWithGrowingBonusesAndMoveTheGoal(string goal)
	{
		var doll = Launch(0.9f, goal);
		Assert.Contains("air x2 +200", Output);
		Assert.Contains("flip x2 +400", Output);
		Assert.InRange(doll.TotalAirTime, 6, 8);
		Assert.InRange(doll.TotalFlipCount, 3, 6);
		// The goal value tracks the flight's air time, flip count or twice the top spine1 speed,
		// compared to three decimal places.
		var expected = goal == "Air" ? doll.TotalAirTime : goal == "Flips" ? doll.TotalFlipCount : 2 * _topSpeed;
		Assert.Equal(expected, App.UserData.GoalValue.Value, 3);
	}

	[Fact]
	public void LandingHitsBreakBonesWithTheirEffects()
	{
		var doll = Launch(0.9f, "Bones");
		// The landing breaks spine1, spine2, spine3 and then head, in that order; BrokenBones
		// keeps the same order, and the Bones goal reads 4.
		Assert.Equal(new[] { "spine1", "spine2", "spine3", "head" }, _hits);
		Assert.Equal(new[] { "spine1", "spine2", "spine3", "head" }, doll.BrokenBones.Keys);
		Assert.Equal(4, App.UserData.GoalValue.Value);
		Assert.True(_scene.Blood.particleCount > 4);
		Assert.Contains("sound: hit", Output);
		Assert.Contains("sound: crack", Output);
		Assert.Equal(new Color(0.5f, 0.2f, 0.2f), Tint("head"));
		Assert.True(BoneShown("head"));
		Assert.Equal(0.2f, Time.timeScale);
		Assert.False(Welded());
	}

	[Fact]
	public void BreaksPayMoreEachTimeAndOnlyHeadAndSpineSlowTime()
	{
		var doll = Build("Bones", "Arm");
		doll.StartSimulate(0);
		Hit("armLU", 100);
		Hit("armLU", 100);
		// Two breaks of the same arm pay 300 and then 450. They leave time at full speed and keep
		// the weld, unlike the later spine2 break, which slows time to 0.2.
		Assert.Contains("BoneBreak +300", Output);
		Assert.Contains("BoneBreak +450", Output);
		Assert.Equal(2, doll.BrokenBones["armLU"]);
		Assert.Equal(1, Time.timeScale);
		Assert.True(Welded());

		Hit("spine2", 100);
		Assert.Equal(0.2f, Time.timeScale);
		Assert.Equal(2, App.UserData.GoalValue.Value);
	}

	[Fact]
	public void HitsBelowMinDamageLeaveNoTintAndNoScore()
	{
		var doll = Build();
		doll.StartSimulate(0);
		// The damage threshold lies between speeds 13 and 14: a hit at 13 leaves white and 0
		// points, while a hit at 14 tints the part and scores 21.
		Hit("armLU", 13);
		Assert.Equal(Color.white, Tint("armLU"));
		Assert.Equal(0, _scene.Game.ScorePanel.Score);
		Hit("armLU", 14);
		Assert.NotEqual(Color.white, Tint("armLU"));
		Assert.Equal(21, _scene.Game.ScorePanel.Score);
	}

	[Fact]
	public void SlowMoEasesTimeBackUnlessItIsOff()
	{
		var doll = Build();
		doll.SlowMo();
		// Time is slowed to 0.2 and is back to 1 by 1.3 s.
		Scene.Run(() => Time.time > 0.2f);
		Assert.Equal(0.2f, Time.timeScale);
		Scene.Run(() => Time.time > 1.3f);
		Assert.Equal(1, Time.timeScale);

		doll.IsUseSlowMo = false;
		doll.SlowMo();
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void TheDollRestsAfterLandingAndWakesWhenItMovesOrIsHit()
	{
		var doll = Launch(0);
		var ends = 0;
		doll.MoveEnd += () => ends++;
		// After resting, two more seconds bring no further MoveEnd.
		Scene.Run(() => Time.time > 2);
		Assert.Equal(0, ends);
		Assert.True(_rested && doll.IsGrounded);

		_scene.Parts["spine1"].Rigidbody.velocity = new Vector3(0, 5);
		Scene.Run(() => !doll.IsGrounded);
		// One more frame is stepped after lift-off before MoveStart is expected to have cleared
		// _rested.
		EngineLoop.Frame();
		Assert.False(_rested);
		Scene.Run(() => _rested);
		Hit("armLU", 30);
		Assert.False(_rested);
	}

	[Fact]
	public void TheReplayRedoesTheRecordedEffectsAndPassesOverLostObjects()
	{
		var doll = Launch(0.9f);
		// The live slow motion and bone are left to end first, so what the replay shows can be
		// told apart from them.
		Scene.Run(() => Time.timeScale >= 1 && !BoneShown("head"));
		var blood = _scene.Blood.particleCount;
		doll.ClearPartsColor();
		// The event names an object that does not exist; playing must pass over it and still run
		// to the end.
		_scene.Game.ReplayManager.AddEvent("/Doll/gone", "ShowBone");
		_scene.Game.ReplayManager.Play();
		var shown = new HashSet<string>();
		Scene.Run(() =>
		{
			if (Tint("spine1").g < 1) shown.Add("tint");
			if (BoneShown("head")) shown.Add("bone");
			if (Time.timeScale < 1) shown.Add("slow motion");
			return !_scene.Game.ReplayManager.IsPlaying;
		});
		// Playing emits the recorded blood again, which doubles the particle count.
		Assert.Equal(2 * blood, _scene.Blood.particleCount);
		Assert.Equivalent(new[] { "tint", "bone", "slow motion" }, shown);
	}

	[Fact]
	public void ClearPartsColorGivesTheColoursBackAndHidesTheBones()
	{
		var doll = Build();
		doll.StartSimulate(0);
		Hit("head", 100);
		// Reflection clears armLL's private _bone, so ClearPartsColor has to cope with a part that
		// has no bone.
		typeof(DollPart).GetField("_bone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(_scene.Parts["armLL"], null);
		doll.ClearPartsColor();
		Scene.Run(() => Time.time > 0.1f);
		Assert.Equal(Color.white, Tint("head"));
		Assert.False(BoneShown("head"));
	}

	[Fact]
	public void GizmosDrawTheProbesTheHoldersAndTheArrowEnd()
	{
		var doll = Build();
		doll.SendMessage("OnDrawGizmos");
		// Gizmo lines print a Color, then "at" a Vector3, then a radius. Expected here: a black
		// sphere of radius 2.4 at (0, 1.15), a 0.15 sphere at (-0.35, 1.09), and a last line with
		// radius 0.1.
		Assert.Contains("RGBA(0.000, 0.000, 0.000, 1.000) at (0.00, 1.15, 0.00) radius 2.4", Output);
		Assert.Contains("at (-0.35, 1.09, 0.00) radius 0.15", Output);
		Assert.EndsWith("radius 0.1", Output.Trim());
	}
}
