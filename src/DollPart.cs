/*
 * Turns each collision of a ragdoll piece into damage based on impact speed. It plays hit and
 * bone-break sounds, flashes the sprite and bone, emits blood, records replay events and reports
 * the multiplied damage to the owning Doll through Hit. ShowDamage and ShowBone replay those
 * effects from recorded event strings. The spring methods drive the piece's HingeJoint for Doll's
 * behaviours: single springs stop any running cycle, the array overload starts a looping cycle,
 * and ClearSpring restores the spring read in Awake.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collider), typeof(SpriteRenderer))]
public class DollPart : GroundDedector
{
	#region Fields

	[SerializeField] private string _desc;
	[Space(10)]
	[SerializeField] private RandomAudio _bodyHit;
	[SerializeField] private RandomAudio _boneBreak;
	[SerializeField] private float _damageMultiplier = 1;
	[SerializeField] private SpriteRenderer _bone;

	private Color _color;
	private SpriteRenderer _spriteRenderer;
	private Color _boneColor;

	private HingeJoint _joint;
	private bool _useSpring;
	private JointSpring _spring;

	private string _path;

	#endregion

	#region Properties

	public Doll Doll { get; private set; }

	public float DamageMultiplier
	{
		get { return _damageMultiplier; }
	}

	public string Desc
	{
		get { return _desc; }
	}

	#endregion

	#region Events

	public event System.Action<DollPart, int> Hit;

	#endregion

	#region Methods

	protected override void Awake()
	{
		base.Awake();

		_spriteRenderer = GetComponent<SpriteRenderer>();
		_color = _spriteRenderer.color;

		// Returning here also skips the joint lookup, so a part without a bone sprite keeps _joint
		// null and every spring method does nothing on it.
		if(_bone == null)
		{
			return;
		}

		_bone.gameObject.SetActive(false);
		_boneColor = _bone.color;

		_joint = GetComponent<HingeJoint>();
		if (_joint == null)
		{
			return;
		}

		// Saved so ClearSpring can restore the authored spring.
		_useSpring = _joint.useSpring;
		_spring = _joint.spring;
	}

	public void Init(Doll doll)
	{
		Doll = doll;
		transform.parent = Doll.transform;
		// Taken after reparenting, so the path reflects the doll as parent.
		_path = ReplaySystem.ReplayManager.GetGameObjectPath(transform);
	}

	/// <summary>
	/// parameters uses the format built in OnCollisionEnter: the blood amount, then one "_x;y;z"
	/// group per contact, e.g. "0.045_1;2;0". An empty string replays only the tint.
	/// </summary>
	public void ShowDamage(string parameters)
	{
		_spriteRenderer.color = new Color(0.5f, 0.2f, 0.2f);
		Go.killAllTweensWithTarget(_spriteRenderer);
		Go.to(_spriteRenderer, Doll.HitFadeTime, new GoTweenConfig()
			.addTweenProperty(new ColorTweenProperty("color", _color))
			.setDelay(Doll.HitBlinkTime)
			.setEaseType(GoEaseType.ExpoOut));

		if (string.IsNullOrEmpty(parameters))
		{
			return;
		}

		var splitted = parameters.Split('_');
		var amount = float.Parse(splitted[0]);
		var ps = ParticlesManager.Get("blood");
		if (ps != null)
		{
			for (var i = 1; i < splitted.Length; i++)
			{
				var splittedPos = splitted[i].Split(';');
				var position = new Vector3(float.Parse(splittedPos[0]), float.Parse(splittedPos[1]), float.Parse(splittedPos[2]));
				ps.Emit(position, 0, amount);
			}
		}
	}

	public void ShowBone()
	{
		if (_bone == null)
		{
			return;
		}

		_bone.gameObject.SetActive(true);
		var c = _boneColor;
		c.a = 0;
		_bone.color = c;
		Go.killAllTweensWithTarget(_bone);
		// Fades the bone in over half of HitBlinkTime, back out on the ping-pong second iteration,
		// then hides it; with HitBlinkTime 0.5 that is 0.25 s each way.
		Go.to(_bone, Doll.HitBlinkTime*0.5f, new GoTweenConfig()
			.colorProp("color", _boneColor)
			.setEaseType(GoEaseType.Linear)
			.setIterations(2, GoLoopType.PingPong)
			.onComplete(tween => 
			{
				_bone.gameObject.SetActive(false);
			}));
	}

	public void ClearColorAndBoneVisibility()
	{
		Go.killAllTweensWithTarget(_spriteRenderer);
		Go.killAllTweensWithTarget(_bone);
		_spriteRenderer.color = _color;
		if (_bone != null)
		{
			_bone.gameObject.SetActive(false);
		}
	}

	protected override void OnCollisionEnter(Collision collision)
	{
		base.OnCollisionEnter(collision);

		if(Doll == null)
		{
			return;
		}

		// Example: relative speed 80 gives damage 120; with DamageToBrake 100, the hit sound plays
		// at 0.6 and the bone sound at 0.42.
		var damage = (int)(collision.relativeVelocity.magnitude * 1.5f);

		var audioVolume = damage * 0.5f / Doll.DamageToBrake;
		if(audioVolume > 0.1f)
		{
			_bodyHit.Play(audioVolume);
		}

		if (damage > Doll.DamageToBrake)
		{
			var boneAudioVolume = damage * 0.35f / Doll.DamageToBrake;
			_boneBreak.Play(boneAudioVolume);

			ShowBone();

			if (Game.Instanse != null && Game.Instanse.ReplayManager.IsRecording)
			{
				Game.Instanse.ReplayManager.AddEvent(_path, "ShowBone");
			}
		}

		// Impacts below MinDamage get no tint and raise no Hit.
		if (damage < Doll.MinDamage)
		{
			return;
		}

		_spriteRenderer.color = new Color(0.5f, 0.2f, 0.2f);
		Go.killAllTweensWithTarget(_spriteRenderer);
		Go.to(_spriteRenderer, Doll.HitFadeTime, new GoTweenConfig()
			.addTweenProperty(new ColorTweenProperty("color", _color))
			.setDelay(Doll.HitBlinkTime)
			.setEaseType(GoEaseType.ExpoOut));

		// The bone test above used raw damage, while blood and Hit use this value: with multiplier
		// 1.5, 120 becomes 180 and the blood amount is 180 × 2.5 / 10000 = 0.045.
		damage = Mathf.RoundToInt(damage*_damageMultiplier);

		var desc = string.Empty;
		if (damage > Doll.DamageToBrake)
		{
			var ps = ParticlesManager.Get("blood");
			if (ps != null)
			{
				var amount = damage * (1 + _damageMultiplier)/ 10000f;
				desc += amount;
				for (var i = 0; i < collision.contacts.Length; i++)
				{
					ps.Emit(collision.contacts[i].point, 0, amount);
					desc += "_" + collision.contacts[i].point.x + ";" + collision.contacts[i].point.y + ";" + collision.contacts[i].point.z;
				}
			}
		}

		// desc is empty when no blood was emitted, and ShowDamage then only tints.
		if (Game.Instanse != null && Game.Instanse.ReplayManager.IsRecording)
		{
			Game.Instanse.ReplayManager.AddEvent(_path, "ShowDamage", desc);
		}

		if (Hit != null)
		{
			Hit(this, damage);
		}
	}

	#endregion

	#region Private methods

	private void OnDestroy()
	{
		Go.killAllTweensWithTarget(_spriteRenderer);
		Go.killAllTweensWithTarget(_bone);
	}

	#endregion

	#region Spring

	public void SetSpring(float springForce, float damper = 0)
	{
		if (_joint == null)
		{
			return;
		}

		// Stops any cycle from the array overload so it cannot overwrite this spring on its next
		// phase.
		StopAllCoroutines();

		_joint.useSpring = true;
		_joint.spring = new JointSpring {spring = springForce, damper = damper, targetPosition = _joint.angle};
	}

	public void SetSpring(JointSpring spring)
	{
		if (_joint == null)
		{
			return;
		}

		StopAllCoroutines();

		_joint.useSpring = true;
		_joint.spring = spring;
	}

	/// <summary>
	/// Does not stop a running cycle itself; Doll calls ClearSpring on every part first.
	/// </summary>
	public void SetSpring(JointSpring[] springs, float[] springsDurations)
	{
		if (_joint == null)
		{
			return;
		}

		if (springs.Length != springsDurations.Length)
		{
			Debug.LogWarning("Springs count not equals durations count!");
			return;
		}

		StartCoroutine(SpringsCoroutine(springs, springsDurations));
	}

	public void ClearSpring()
	{
		if(_joint == null)
		{
			return;
		}

		StopAllCoroutines();

		_joint.useSpring = _useSpring;
		_joint.spring = _spring;
	}
	/// <summary>
	/// Loops until StopAllCoroutines runs in SetSpring or ClearSpring, or the GameObject is
	/// deactivated or destroyed. WaitForSeconds uses scaled time, so slow motion stretches each
	/// phase.
	/// </summary>
	private IEnumerator SpringsCoroutine(JointSpring[] springs, float[] springsDurations)
	{
		_joint.useSpring = true;
		while (true)
		{
			for (var i = 0; i < springs.Length; i++)
			{
				_joint.spring = springs[i];
				yield return new WaitForSeconds(springsDurations[i]);
			}
		}
	}

	#endregion
}
