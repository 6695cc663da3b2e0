/*
 * Drives a ragdoll built from DollPart children. Awake collects the parts into a table keyed by
 * name and subscribes to their hit events. StartSimulate pins the holder points to nearby bodies,
 * turns physics on for the parts and fires the launch impulse. From then on, FixedUpdate reads the
 * Spine1 body each physics step to raise move start and end events, award air and flip scores,
 * update goal progress and pick a behaviour, which SetBehaviour turns into hinge springs on the
 * parts. Hits reported by parts flow through PartOnHit, which scores them, counts broken bones,
 * can trigger slow motion and frees the holders once the head breaks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Doll : MonoBehaviour
{
	#region Const

	/// <summary>
	/// Keys into _parts; each must equal the GameObject name of a child DollPart, because
	/// SetBehaviour and FixedUpdate index the table directly and FindParts keys it by name.
	/// </summary>
	private const string Head = "head";
	private const string Spine1 = "spine1";
	private const string Spine2 = "spine2";
	private const string Spine3 = "spine3";
	private const string ArmLU = "armLU";
	private const string ArmLL = "armLL";
	private const string ArmRU = "armRU";
	private const string ArmRL = "armRL";
	private const string LegLU = "legLU";
	private const string LegLL = "legLL";
	private const string LegRU = "legRU";
	private const string LegRL = "legRL";
	private const string FootR = "footR";
	private const string FootL = "footL";

	#endregion

	#region Events

	public event Action MoveStart;
	public event Action MoveEnd;
	public event Action<DollPart, int> PartHit;

	#endregion

	#region Fields

	

	/// <summary>
	/// Filled once in Awake by FindParts; a second part with the same name makes Dictionary.Add
	/// throw.
	/// </summary>
	private readonly Dictionary<string, DollPart> _parts = new Dictionary<string, DollPart>();
	/// <summary>
	/// Joints created by StartSimulate. An entry becomes null once Unity destroys that joint,
	/// either when it breaks under HoldersBreakForce or when PartOnHit handles a head break.
	/// </summary>
	private readonly List<Joint> _holdersJoints = new List<Joint>();

	/// <summary>
	/// AddArrowForce pushes the parts touching ArrowEnd along the vector from ArrowStart to
	/// ArrowEnd, then hides ArrowEnd so the launch fires once.
	/// </summary>
	[Space(10)]
	public Transform ArrowStart;
	public Transform ArrowEnd;

	/// <summary>
	/// Each holder is a child transform; its parent gets a FixedJoint to the first non-part body
	/// found within 0.15 units of it.
	/// </summary>
	public Transform[] Holders;
	/// <summary>
	/// Used as both breakForce and breakTorque of every holder joint.
	/// </summary>
	public int HoldersBreakForce = 100;

	/// <summary>
	/// Impulse range mapped from the launch amount; AddArrowForce splits the result across all
	/// colliders at the arrow tip.
	/// </summary>
	[Space(10)]
	public int MinForce = 50;
	public int MaxForce = 600;

	[Space(10)]
	public int MinDamage = 20;
	/// <summary>
	/// Compared with raw collision damage, that is, before the part multiplier, both here and in
	/// DollPart.
	/// </summary>
	public int DamageToBrake = 100;
	public float HitBlinkTime = 0.5f;
	public float HitFadeTime = 2f;
	/// <summary>
	/// Matched exactly against DollPart.Desc, not against the GameObject names used by the part
	/// constants.
	/// </summary>
	public string[] BonesToSlowmo = { "Head", "Spine" };

	public int AirScore = 100;
	public int FlipScore = 200;

	[Space(10)]
	public bool IsUseBehaviour = true;
	public bool IsUseSlowMo = true;

	/// <summary>
	/// Time of takeoff or of the last air award; FixedUpdate awards air every 0.5 s measured from
	/// it.
	/// </summary>
	private float _startAirTime;
	/// <summary>
	/// Air awards in the current jump; reset when the doll leaves the ground.
	/// </summary>
	private int _airCount;
	/// <summary>
	/// Sum of raw Spine1 angular velocity z samples, one per physics step; cleared after each flip.
	/// </summary>
	private float _rotation;
	/// <summary>
	/// True from MoveEnd until the next MoveStart, so each event fires once per change.
	/// </summary>
	private bool _sleep;
	private string _path;
	/// <summary>
	/// Latches true on the first step with no vehicle part near Spine1; the vehicle probe is
	/// skipped after that.
	/// </summary>
	private bool _leftVehicle;

	#endregion

	#region Properties

	/// <summary>
	/// Wraps Time.timeScale in a property so the tween in SlowMo can animate it by name.
	/// </summary>
	public float TimeScale
	{
		get { return Time.timeScale; }
		set { Time.timeScale = value; }
	}

	/// <summary>
	/// Break counts per part name; a key appears on the part's first break.
	/// </summary>
	public Dictionary<string, int> BrokenBones { get; private set; }
	public int TotalBoneBreaksCount { get; private set; }
	public int TotalFlipCount { get; private set; }

	public float TotalAirTime { get; private set; }

	public bool IsGrounded { get; private set; }

	public DollBehaviourType Behaviour { get; private set; }

	public bool IsSimulating { get; private set; }

	#endregion

	#region Methods

	/// <summary>
	/// Parts are collected before Init reparents them under the doll, so the search still follows
	/// the authored hierarchy.
	/// </summary>
	private void Awake()
	{
		BrokenBones = new Dictionary<string, int>();
		FindParts(transform);

		foreach (var part in _parts.Values)
		{
			part.Init(this);
			part.Hit += PartOnHit;
		}
	}

	private void Start()
	{
		_path = ReplaySystem.ReplayManager.GetGameObjectPath(transform);
	}

	/// <summary>
	/// amount is the launch strength; the Lerp in AddArrowForce clamps it to 0..1.
	/// </summary>
	public void StartSimulate(float amount)
	{
		IsSimulating = true;

		foreach (var holder in Holders)
		{
			var hits = Physics.OverlapSphere(holder.transform.position, 0.15f);
			Rigidbody body = null;

			// Only the first collider that is not a doll part is considered; if that collider has
			// no attached rigidbody, the holder is skipped.
			foreach (var hit in hits)
			{
				if (hit.GetComponent<DollPart>() != null)
				{
					continue;
				}

				body = hit.attachedRigidbody;
				break;
			}

			if (body == null)
			{
				continue;
			}

			// The joint anchor is in the parent's local space, where holder.localPosition is
			// measured, so the joint pins the parent at the holder point.
			var holderJoint = holder.parent.gameObject.AddComponent<FixedJoint>();
			holderJoint.breakForce = holderJoint.breakTorque = HoldersBreakForce;
			holderJoint.anchor = holder.localPosition;
			holderJoint.connectedBody = body;
			_holdersJoints.Add(holderJoint);
		}

		// Parts turn non-kinematic before AddArrowForce, because impulses do not move kinematic
		// bodies.
		foreach (var part in _parts.Values)
		{
			part.rigidbody.isKinematic = !IsSimulating;
		}

		AddArrowForce(amount);
		_startAirTime = Time.time;
	}

	public void SetPose(DollPose pose)
	{
		pose.Set(this);
	}

	/// <summary>
	/// Re-applying the current behaviour does nothing, which keeps the Fly spring cycles running
	/// across the per-step calls from FixedUpdate. Each switch first restores every joint to its
	/// authored spring, so Relax, which has no case below, leaves them that way.
	/// </summary>
	public void SetBehaviour(DollBehaviourType behaviour)
	{
		if(!IsUseBehaviour || Behaviour == behaviour)
		{
			return;
		}

		Behaviour = behaviour;

		foreach (var part in _parts.Values)
		{
			part.ClearSpring();
		}

		switch (behaviour)
		{
			case DollBehaviourType.Defence:
				_parts[ArmLU].SetSpring(new JointSpring { spring = 15, targetPosition = 25 });
				_parts[ArmLL].SetSpring(new JointSpring { spring = 10, targetPosition = 65 });
				_parts[ArmRU].SetSpring(new JointSpring { spring = 15, targetPosition = 35 });
				_parts[ArmRL].SetSpring(new JointSpring { spring = 10, targetPosition = 55 });

				_parts[LegLU].SetSpring(new JointSpring { spring = 20, targetPosition = 125 });
				_parts[LegLL].SetSpring(new JointSpring { spring = 20, targetPosition = -95 });
				_parts[LegRU].SetSpring(new JointSpring { spring = 20, targetPosition = 115 });
				_parts[LegRL].SetSpring(new JointSpring { spring = 20, targetPosition = -105 });

				_parts[FootL].SetSpring(new JointSpring { spring = 5, targetPosition = 5 });
				_parts[FootR].SetSpring(new JointSpring { spring = 5, targetPosition = -5 });

				_parts[Spine2].SetSpring(new JointSpring { spring = 30, targetPosition = -25 });
				_parts[Spine3].SetSpring(new JointSpring { spring = 30, targetPosition = -25 });

				_parts[Head].SetSpring(new JointSpring { spring = 20, targetPosition = -25 });
				break;
			// Each Fly limb alternates between two targets every 0.5 s through a coroutine, with
			// left and right limbs in opposite phase.
			case DollBehaviourType.Fly:
				_parts[ArmLU].SetSpring(new[]
					{
						new JointSpring {spring = 20, damper = 4, targetPosition = 90},
						new JointSpring {spring = 20, damper = 4, targetPosition = -30}
					}, new[] {0.5f, 0.5f});
				_parts[ArmLL].SetSpring(new[]
					{
						new JointSpring {spring = 20, damper = 4, targetPosition = 60},
						new JointSpring {spring = 20, damper = 4}
					}, new[] {0.5f, 0.5f});
				_parts[ArmRU].SetSpring(new[]
					{
						new JointSpring {spring = 20, damper = 4, targetPosition = -30},
						new JointSpring {spring = 20, damper = 4, targetPosition = 90}
					}, new[] {0.5f, 0.5f});
				_parts[ArmRL].SetSpring(new[] 
					{
						new JointSpring {spring = 20, damper = 4},
						new JointSpring {spring = 20, damper = 4, targetPosition = 60} 
					}, new[] { 0.5f, 0.5f });

				_parts[LegLU].SetSpring(new[]
					{
						new JointSpring {spring = 30, damper = 6, targetPosition = -25},
						new JointSpring {spring = 30, damper = 6, targetPosition = 75}
					}, new[] {0.5f, 0.5f});
				_parts[LegLL].SetSpring(new[]
					{
						new JointSpring {spring = 30, damper = 6},
						new JointSpring {spring = 30, damper = 6, targetPosition = -60}
					}, new[] {0.5f, 0.5f});
				_parts[LegRU].SetSpring(new[]
					{
						new JointSpring {spring = 30, damper = 6, targetPosition = 75},
						new JointSpring {spring = 30, damper = 6, targetPosition = -25}
					}, new[] {0.5f, 0.5f});
				_parts[LegRL].SetSpring(new[]
					{
						new JointSpring {spring = 30, damper = 6, targetPosition = -60},
						new JointSpring {spring = 30, damper = 6}
					}, new[] {0.5f, 0.5f});

				_parts[Spine2].SetSpring(new JointSpring { spring = 30, damper = 6, targetPosition = -10 });
				_parts[Spine3].SetSpring(new JointSpring { spring = 30, damper = 6, targetPosition = -10 });
				break;
			// This overload targets the joint's current angle, so the limbs hold whatever pose
			// they have when the switch happens.
			case DollBehaviourType.OnVehicle:
				_parts[ArmLU].SetSpring(10, 1);
				_parts[ArmLL].SetSpring(10, 1);
				_parts[ArmRU].SetSpring(10, 1);
				_parts[ArmRL].SetSpring(10, 1);

				_parts[LegLU].SetSpring(20, 2);
				_parts[LegLL].SetSpring(20, 2);
				_parts[LegRU].SetSpring(20, 2);
				_parts[LegRL].SetSpring(20, 2);

				_parts[FootL].SetSpring(20, 2);
				_parts[FootR].SetSpring(20, 2);

				_parts[Spine2].SetSpring(30, 3);
				_parts[Spine3].SetSpring(30, 3);

				_parts[Head].SetSpring(20, 2);
				break;
		}
	}

	private void FixedUpdate()
	{
		if(!IsSimulating)
		{
			return;
		}

		// Sleep and wake are judged from Spine1 speed alone, with a threshold of 1 unit per
		// second.
		if (_parts[Spine1].Rigidbody.velocity.magnitude < 1)
		{
			if (!_sleep)
			{
				_sleep = true;
				if (MoveEnd != null)
				{
					MoveEnd();
				}
			}
		}
		else if (_sleep)
		{
			_sleep = false;
			if (MoveStart != null)
			{
				MoveStart();
			}
		}

		var wasGrounded = IsGrounded;
		IsGrounded = _parts[Spine1].CheckForGrounded();
		// Leaving the ground restarts the air timer and the repeat count, so each jump's
		// multiplier starts from one.
		if (wasGrounded && !IsGrounded)
		{
			_startAirTime = Time.time;
			_airCount = 0;
		}
		// With AirScore 100, awards at 0.5, 1 and 1.5 s of one airborne stretch give 100 "air",
		// 200 "air x2" and 300 "air x3".
		if (!IsGrounded && Time.time - _startAirTime > 0.5f)
		{
			_startAirTime = Time.time;
			var scoreText = "air";
			if (_airCount > 0)
			{
				scoreText += " x" + (_airCount + 1);
			}

			if (Game.Instanse != null)
			{
				Game.Instanse.ScorePanel.AddScore(AirScore * (1 + _airCount), ScoreType.Air, scoreText);
			}
			_airCount++;
		}
		if (!IsGrounded)
		{
			TotalAirTime += Time.fixedDeltaTime;

			if (Game.Instanse != null && Game.Instanse.Goal != null && Game.Instanse.Goal.Type == GoalType.Air)
			{
				App.UserData.GoalValue.Add(Time.fixedDeltaTime);
			}
		}

		_rotation += _parts[Spine1].Rigidbody.angularVelocity.z;

		if (Mathf.Abs(_rotation) > 360)
		{
			_rotation = 0;
			var scoreText = "flip";
			// TotalFlipCount is only ever incremented, so flip awards keep growing over the whole
			// run: 200, 400, 600 with FlipScore 200.
			if (TotalFlipCount > 0)
			{
				scoreText += " x" + (TotalFlipCount + 1);
			}

			if (Game.Instanse != null)
			{
				Game.Instanse.ScorePanel.AddScore(FlipScore * (1 + TotalFlipCount), ScoreType.Flip, scoreText);
			}
			TotalFlipCount++;

			if (Game.Instanse != null && Game.Instanse.Goal != null && Game.Instanse.Goal.Type == GoalType.Flips)
			{
				App.UserData.GoalValue.Add(1);
			}
		}

		// A destroyed joint compares equal to null in Unity, so this ends true while at least one
		// holder joint is intact.
		var isHolders = false;
		foreach (var holdersJoint in _holdersJoints)
		{
			if(holdersJoint == null)
			{
				continue;
			}

			isHolders = true;
			break;
		}

		var isVehicle = false;
		if (!_leftVehicle)
		{
			var hits = Physics.OverlapSphere(_parts[Spine1].transform.position, 2.4f);
			foreach (var hit in hits)
			{
				// A hit counts if the collider or its direct parent carries a VehiclePart.
				if (hit.GetComponent<VehiclePart>() == null && (hit.transform.parent == null || hit.transform.parent.GetComponent<VehiclePart>() == null))
				{
					continue;
				}

				isVehicle = true;
				break;
			}
		}

		if (!_leftVehicle && !isVehicle)
		{
			_leftVehicle = true;
		}

		// Priority is broken head, then vehicle, then airborne, then fast head, then Relax.
		// OnVehicle needs the holders still attached, or no holders at all.
		if(BrokenBones.ContainsKey(Head))
		{
			SetBehaviour(DollBehaviourType.Relax);
		}
		else if (isVehicle && (isHolders || _holdersJoints.Count == 0))
		{
			SetBehaviour(DollBehaviourType.OnVehicle);
		}
		else
		{
			var onGround = false;
			// Probes for ground where the head will be in half a second: with Spine1 moving at
			// (10,0,0), the 1.6-unit sphere is centred 5 units ahead of the head.
			var hits = Physics.OverlapSphere(_parts[Head].transform.position + _parts[Spine1].Rigidbody.velocity*0.5f, 1.6f);
			foreach (var hit in hits)
			{
				if (hit.GetComponent<Ground>() == null)
				{
					continue;
				}

				onGround = true;
				break;
			}

			if (!onGround && !IsGrounded)
			{
				SetBehaviour(DollBehaviourType.Fly);
			}
			else if (_parts[Head].Rigidbody.velocity.magnitude > 3)
			{
				SetBehaviour(DollBehaviourType.Defence);
			}
			else
			{
				SetBehaviour(DollBehaviourType.Relax);
			}
		}

		if(Game.Instanse != null && Game.Instanse.Goal != null)
		{
			if (Game.Instanse.Goal.Type == GoalType.Velocity)
			{
				// Keeps the peak of twice the Spine1 speed as goal progress.
				if (_parts[Spine1].Rigidbody.velocity.magnitude*2 > App.UserData.GoalValue.Value)
				{
					App.UserData.GoalValue.Set(_parts[Spine1].Rigidbody.velocity.magnitude * 2);
				}
			}
		}
	}

	public void SlowMo()
	{
		if(!IsUseSlowMo)
		{
			return;
		}

		// Killing earlier tweens lets a new slow motion restart from 0.2 instead of stacking on
		// one in progress.
		Go.killAllTweensWithTarget(this);
		TimeScale = 0.2f;
		// "TimeScale" names the property above, so the two must stay in step.
		Go.to(this, 1f, new GoTweenConfig()
			.floatProp("TimeScale", 1f)
			.setDelay(0.2f)
			.setEaseType(GoEaseType.ExpoOut));

		if(Game.Instanse != null && Game.Instanse.ReplayManager.IsRecording)
		{
			Game.Instanse.ReplayManager.AddEvent(_path, "SlowMo");
		}
	}

	/// <summary>
	/// The spheres drawn while playing are the same ground and vehicle probes that FixedUpdate
	/// uses.
	/// </summary>
	private void OnDrawGizmos()
	{
		if(Application.isPlaying)
		{
			switch (Behaviour)
			{
				case DollBehaviourType.Relax:
					Gizmos.color = Color.white;
					break;
				case DollBehaviourType.Defence:
					Gizmos.color = Color.green;
					break;
				case DollBehaviourType.Fly:
					Gizmos.color = Color.blue;
					break;
				case DollBehaviourType.OnVehicle:
					Gizmos.color = Color.black;
					break;
			}

			Gizmos.DrawWireSphere(_parts[Head].transform.position + _parts[Spine1].rigidbody.velocity*0.5f, 1.6f);

			if (!_leftVehicle)
			{
				Gizmos.color = Color.black;
				Gizmos.DrawWireSphere(_parts[Spine1].transform.position, 2.4f);
			}
			
		}

		Gizmos.color = Color.yellow;

		if(Holders != null && Holders.Length > 0)
		{
			foreach (var holder in Holders)
			{
				if(holder == null)
				{
					continue;
				}

				Gizmos.DrawWireSphere(holder.position, 0.15f);
			}
		}

		if (ArrowEnd == null || !ArrowEnd.gameObject.activeSelf)
		{
			return;
		}

		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(ArrowEnd.position, 0.1f);
	}

	private void OnDestroy()
	{
		Go.killAllTweensWithTarget(this);

		foreach (var part in _parts.Values)
		{
			part.Hit -= PartOnHit;
		}
	}

	public void ClearPartsColor()
	{
		foreach (var part in _parts.Values)
		{
			part.ClearColorAndBoneVisibility();
		}
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Example: amount 0.5 gives Lerp(50, 600, 0.5) = 325; with two colliders at the tip, each part
	/// gets about 162.5 times the arrow vector, varied by up to 10%. The vector is not normalized,
	/// so a longer arrow pushes harder.
	/// </summary>
	private void AddArrowForce(float amount)
	{
		if (!IsSimulating || ArrowEnd == null || !ArrowEnd.gameObject.activeSelf)
		{
			return;
		}

		var hits = Physics.OverlapSphere(ArrowEnd.position, 0.1f);
		if (hits.Length == 0)
		{
			return;
		}

		var force = UnityEngine.Random.Range(0.9f, 1.1f) * Mathf.Lerp(MinForce, MaxForce, amount) / hits.Length;

		for (var i = 0; i < hits.Length; i++)
		{
			var dollPart = hits[i].GetComponent<DollPart>();
			if (dollPart == null)
			{
				continue;
			}

			var direction = ArrowEnd.position - ArrowStart.position;
			dollPart.rigidbody.AddForceAtPosition(direction * force, ArrowEnd.position, ForceMode.Impulse);
		}

		// Hidden even when no part was hit, so any later call returns early.
		ArrowEnd.gameObject.SetActive(false);
	}

	/// <summary>
	/// damageScore arrives already multiplied by the part's DamageMultiplier. Dividing recovers the
	/// raw damage for the break test, while the scores use the multiplied value.
	/// </summary>
	private void PartOnHit(DollPart dollPart, int damageScore)
	{
		if (!IsSimulating)
		{
			return;
		}

		var damage = damageScore / dollPart.DamageMultiplier;

		if(Game.Instanse != null)
		{
			Game.Instanse.ScorePanel.AddScore(damageScore);
		}

		if (damage > DamageToBrake)
		{
			TotalBoneBreaksCount++;
			if (Array.IndexOf(BonesToSlowmo, dollPart.Desc) > -1)
			{
				SlowMo();
			}

			if (_sleep)
			{
				_sleep = false;
				if (MoveStart != null)
				{
					MoveStart();
				}
			}

			if (Game.Instanse != null && Game.Instanse.Goal != null && Game.Instanse.Goal.Type == GoalType.Bones)
			{
				// An empty Additional counts every break; otherwise only parts whose Desc matches
				// count.
				if(string.IsNullOrEmpty(Game.Instanse.Goal.Additional))
				{
					App.UserData.GoalValue.Add(1);
				}
				else if(dollPart.Desc == Game.Instanse.Goal.Additional)
				{
					App.UserData.GoalValue.Add(1);
				}
			}

			// The first break of the head destroys every holder joint, releasing the doll.
			if (!BrokenBones.ContainsKey(dollPart.name))
			{
				BrokenBones.Add(dollPart.name, 0);
				if (dollPart.name == Head)
				{
					foreach (var holdersJoint in _holdersJoints)
					{
						Destroy(holdersJoint);
					}
				}
			}

			// A part's first break adds damageScore × 2, its second damageScore × 3, on top of the
			// base score added above.
			BrokenBones[dollPart.name]++;
			if (Game.Instanse != null)
			{
				Game.Instanse.ScorePanel.AddScore(damageScore * (BrokenBones[dollPart.name] + 1), ScoreType.BoneBreak);
			}
		}

		if (PartHit != null)
		{
			PartHit(dollPart, damageScore);
		}

		// Wakes the doll on hits that do not break, since the earlier wake only runs on a break.
		if (_sleep)
		{
			_sleep = false;
			if (MoveStart != null)
			{
				MoveStart();
			}
		}
	}

	/// <summary>
	/// Recurses only through children that carry a DollPart, so parts under a plain transform are
	/// not found.
	/// </summary>
	private void FindParts(Transform parent)
	{
		for (var i = 0; i < parent.childCount; i++)
		{
			var dollPart = parent.GetChild(i).GetComponent<DollPart>();
			if (dollPart == null)
			{
				continue;
			}

			_parts.Add(dollPart.name, dollPart);
			FindParts(dollPart.transform);
		}
	}

	#endregion
}
