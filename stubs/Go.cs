// Stand-in for the tween library: a small working replacement with only what the game calls. Tweens move a named
// property of their target on the engine's frames, by scaled time, after their delay; extra iterations ping-pong.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GoEaseType
{
	Linear,
	ExpoOut
}

public enum GoLoopType
{
	PingPong
}

public class Go : MonoBehaviour
{
	private static readonly List<GoTween> Tweens = new List<GoTween>();
	private static Go _instance;

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		if (_instance == null)
		{
			_instance = new GameObject("Go").AddComponent<Go>();
		}

		var tween = new GoTween(target, duration, config);
		Tweens.Add(tween);
		return tween;
	}

	public static void killAllTweensWithTarget(object target)
	{
		Tweens.RemoveAll(tween => tween.Target == target);
	}

	private void Update()
	{
		foreach (var tween in Tweens.ToArray())
		{
			if (Tweens.Contains(tween) && tween.Update(Time.deltaTime))
			{
				Tweens.Remove(tween);
			}
		}
	}

	private void OnDestroy()
	{
		Tweens.Clear();
	}
}

public class GoTween
{
	private readonly float _duration;
	private readonly GoTweenConfig _config;
	private float _elapsed;
	private bool _started;

	public readonly object Target;

	public GoTween(object target, float duration, GoTweenConfig config)
	{
		Target = target;
		_duration = duration;
		_config = config;
	}

	/// <summary>Moves the tween on; true once it has completed.</summary>
	internal bool Update(float deltaTime)
	{
		_elapsed += deltaTime;
		var time = _elapsed - _config.Delay;
		if (time < 0)
		{
			return false;
		}

		var done = time >= _duration * _config.Iterations;
		var iteration = done ? _config.Iterations - 1 : (int)(time / _duration);
		var t = done ? 1 : time / _duration - iteration;
		if (iteration % 2 == 1)
		{
			t = 1 - t;
		}

		var eased = _config.EaseType == GoEaseType.ExpoOut && t < 1 ? 1 - (float)Math.Pow(2, -10 * t) : t;
		foreach (var property in _config.Properties)
		{
			var info = Target.GetType().GetProperty(property.PropertyName);
			if (!_started)
			{
				property.Start = info.GetValue(Target, null);
			}

			info.SetValue(Target, property.Lerp(eased), null);
		}

		_started = true;

		if (done && _config.OnComplete != null)
		{
			_config.OnComplete(this);
		}

		return done;
	}
}

public class GoTweenConfig
{
	internal readonly List<AbstractTweenProperty> Properties = new List<AbstractTweenProperty>();
	internal float Delay;
	internal GoEaseType EaseType;
	internal int Iterations = 1;
	internal Action<GoTween> OnComplete;

	public GoTweenConfig floatProp(string propertyName, float endValue)
	{
		return addTweenProperty(new FloatTweenProperty(propertyName, endValue));
	}

	public GoTweenConfig colorProp(string propertyName, Color endValue)
	{
		return addTweenProperty(new ColorTweenProperty(propertyName, endValue));
	}

	public GoTweenConfig addTweenProperty(AbstractTweenProperty property)
	{
		Properties.Add(property);
		return this;
	}

	public GoTweenConfig setDelay(float seconds)
	{
		Delay = seconds;
		return this;
	}

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		EaseType = easeType;
		return this;
	}

	/// <summary>
	/// loopType is ignored, so every second iteration always runs backwards.
	/// </summary>
	public GoTweenConfig setIterations(int iterations, GoLoopType loopType)
	{
		Iterations = iterations;
		return this;
	}

	public GoTweenConfig onComplete(Action<GoTween> onComplete)
	{
		OnComplete = onComplete;
		return this;
	}
}

/// <summary>A public property of the target, moved from its value when the tween starts to the end value.</summary>
public abstract class AbstractTweenProperty
{
	internal string PropertyName;
	internal object Start;

	internal abstract object Lerp(float t);
}

public class FloatTweenProperty : AbstractTweenProperty
{
	private readonly float _end;

	public FloatTweenProperty(string propertyName, float endValue)
	{
		PropertyName = propertyName;
		_end = endValue;
	}

	internal override object Lerp(float t)
	{
		return t >= 1 ? _end : (float)Start + (_end - (float)Start) * t;
	}
}

public class ColorTweenProperty : AbstractTweenProperty
{
	private readonly Color _end;

	public ColorTweenProperty(string propertyName, Color endValue)
	{
		PropertyName = propertyName;
		_end = endValue;
	}

	internal override object Lerp(float t)
	{
		var from = (Color)Start;
		return new Color(from.r + (_end.r - from.r) * t, from.g + (_end.g - from.g) * t, from.b + (_end.b - from.b) * t, from.a + (_end.a - from.a) * t);
	}
}
