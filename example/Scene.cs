// Unity's part, for the example and the tests: builds the level as a scene load would, serialized fields set
// before the first frame wakes every behaviour.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Build creates and wakes a scene and Run drives its frames; Parts maps each Layout name to its
/// DollPart, and Seated is the pose those parts were laid out in.
/// </summary>
public class Scene
{
	/// <summary>Each part: name, parent part, Desc, seated position in the doll (x y), damage multiplier.</summary>
	private static readonly string[] Layout =
	{
		"spine1 - Spine 0 0 1", "spine2 spine1 Spine 0 0.1 1", "spine3 spine2 Spine 0 0.2 1", "head spine3 Head 0 0.3 2",
		"armLU spine3 Arm -0.25 0.2 1", "armLL armLU Arm -0.35 0 1", "armRU spine3 Arm 0.25 0.2 1", "armRL armRU Arm 0.35 0 1",
		"legLU spine1 Leg 0.12 -0.1 1", "legLL legLU Leg 0.25 -0.2 1", "footL legLL Foot 0.3 -0.3 1",
		"legRU spine1 Leg 0.14 -0.12 1", "legRL legRU Leg 0.27 -0.22 1", "footR legRL Foot 0.32 -0.32 1"
	};

	public readonly Dictionary<string, DollPart> Parts = new Dictionary<string, DollPart>();
	/// <summary>
	/// Sized for the 14 Layout entries; Angles stay zero, so the seated pose turns no part.
	/// </summary>
	public readonly DollPose Seated = new DollPose { PartNames = new string[14], Positions = new Vector3[14], Angles = new float[14] };
	public Doll Doll;
	public Game Game;
	public Collider Ground;
	public Rigidbody Vehicle;
	public ParticleSystem Blood;

	/// <summary>goalType is a GoalType or "none"; goalAdditional is the Bones goal's part Desc, or empty.</summary>
	public static Scene Build(string goalType, string goalAdditional)
	{
		// Clear destroys whatever an earlier Build left and resets the clock, and the goal value
		// is zeroed because App is static and outlives the scene.
		EngineLoop.Clear();
		App.UserData.GoalValue.Set(0);
		var scene = new Scene();
		scene.Ground = Box("Ground", null, new Vector3(0, -50), new Vector3(10000, 100, 1));
		scene.Ground.gameObject.AddComponent<Ground>();
		var vehicle = Box("Vehicle", null, new Vector3(0, 0.5f), new Vector3(3, 1, 1)).gameObject;
		vehicle.AddComponent<VehiclePart>();
		scene.Vehicle = vehicle.AddComponent<Rigidbody>();
		scene.Vehicle.isKinematic = true;

		// The effect is a child named "blood" of the ParticlesManager object, which is how
		// ParticlesManager.Get("blood") finds it.
		var blood = Child("blood", new GameObject("Particles").AddComponent<ParticlesManager>().transform, new Vector3());
		scene.Blood = blood.gameObject.AddComponent<ParticleSystem>();
		blood.gameObject.AddComponent<ParticleEffect>();
		var bodyHit = Audio("BodyHit", "hit");
		var boneBreak = Audio("BoneBreak", "crack");

		scene.Game = new GameObject("Game").AddComponent<Game>();
		scene.Game.ScorePanel = scene.Game.gameObject.AddComponent<ScorePanel>();
		scene.Game.ReplayManager = scene.Game.gameObject.AddComponent<ReplaySystem.ReplayManager>();
		if (goalType != "none")
		{
			scene.Game.Goal = scene.Game.gameObject.AddComponent<Goal>();
			// Enum.Parse is case-sensitive and throws ArgumentException for a name that is not a
			// GoalType, such as "air".
			scene.Game.Goal.Type = (GoalType)Enum.Parse(typeof(GoalType), goalType);
			scene.Game.Goal.Additional = goalAdditional;
		}

		scene.Doll = new GameObject("Doll").AddComponent<Doll>();
		scene.Doll.transform.position = new Vector3(0, 1.15f);
		scene.Doll.DamageToBrake = 60;
		for (var i = 0; i < Layout.Length; i++)
		{
			var field = Layout[i].Split(' ');
			// A part's parent must come earlier in Layout; naming a later one throws
			// KeyNotFoundException from Parts.
			var parent = field[1] == "-" ? scene.Doll.transform : scene.Parts[field[1]].transform;
			var part = Box(field[0], parent, new Vector3(), new Vector3(0.12f, 0.12f, 0.12f)).gameObject;
			part.AddComponent<Rigidbody>().isKinematic = true;
			part.AddComponent<SpriteRenderer>();
			// Only spine1 hangs from the doll itself and gets no joint; every other part hinges to
			// its parent part's Rigidbody with a spring of 5.
			if (parent != scene.Doll.transform)
			{
				var joint = part.AddComponent<HingeJoint>();
				joint.connectedBody = parent.rigidbody;
				joint.useSpring = true;
				joint.spring = new JointSpring { spring = 5 };
			}

			var dollPart = part.AddComponent<DollPart>();
			Serialize(dollPart, "_desc", field[2]);
			Serialize(dollPart, "_bodyHit", bodyHit);
			Serialize(dollPart, "_boneBreak", boneBreak);
			Serialize(dollPart, "_damageMultiplier", Number(field[5]));
			Serialize(dollPart, "_bone", Child("bone", part.transform, new Vector3()).gameObject.AddComponent<SpriteRenderer>());
			scene.Parts.Add(field[0], dollPart);
			scene.Seated.PartNames[i] = field[0];
			scene.Seated.Positions[i] = new Vector3(Number(field[3]), Number(field[4]));
		}

		var spine2 = scene.Parts["spine2"].transform;
		scene.Doll.ArrowStart = Child("arrowStart", spine2, new Vector3(-0.25f, -0.2f));
		scene.Doll.ArrowEnd = Child("arrowEnd", spine2, new Vector3(0, 0.05f));
		// Each holder sits under a lower arm, so the FixedJoint that Program looks for on
		// holder.parent is on armLL or armRL.
		scene.Doll.Holders = new[]
		{
			Child("holder", scene.Parts["armLL"].transform, new Vector3(0, -0.06f)),
			Child("holder", scene.Parts["armRL"].transform, new Vector3(0, -0.06f))
		};

		// This frame sends Awake, with serialized fields already set, then Start, and moves the
		// clock from 0 to 0.02 s at time scale 1; the seated pose is applied only after it.
		EngineLoop.Frame();
		scene.Doll.SetPose(scene.Seated);
		return scene;
	}

	/// <summary>Runs frames until done, for a minute of frames at most.</summary>
	public static void Run(Func<bool> done)
	{
		// At 0.02 s a frame, 3000 frames make 60 s at time scale 1 but less in slow motion; done
		// is checked first, so a run already done steps no frame.
		for (var frame = 0; frame < 3000 && !done(); frame++)
		{
			EngineLoop.Frame();
		}
	}

	/// <summary>
	/// The parent is set before the local position, so the position ends up relative to the parent.
	/// </summary>
	private static Transform Child(string name, Transform parent, Vector3 localPosition)
	{
		var child = new GameObject(name).transform;
		child.parent = parent;
		child.localPosition = localPosition;
		return child;
	}

	private static Collider Box(string name, Transform parent, Vector3 localPosition, Vector3 size)
	{
		var box = Child(name, parent, localPosition).gameObject.AddComponent<Collider>();
		box.size = size;
		return box;
	}

	/// <summary>
	/// Clip names get 1 and 2 appended, for example "hit1" and "hit2", for RandomAudio.Play to pick
	/// from.
	/// </summary>
	private static RandomAudio Audio(string name, string clip)
	{
		var audio = new GameObject(name);
		audio.AddComponent<AudioSource>();
		var randomAudio = audio.AddComponent<RandomAudio>();
		randomAudio.Clips = new[] { new AudioClip { name = clip + "1" }, new AudioClip { name = clip + "2" } };
		return randomAudio;
	}

	/// <summary>
	/// Sets a private instance field by reflection, as the editor's serialized values would be; a
	/// name the target's type lacks makes GetField return null, and SetValue then throws
	/// NullReferenceException.
	/// </summary>
	private static void Serialize(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}

	private static float Number(string text)
	{
		return float.Parse(text, CultureInfo.InvariantCulture);
	}
}
