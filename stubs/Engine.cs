// Stand-in for the Unity engine's frame loop (EngineLoop, driven by the host) and services: Time, Debug, Gizmos,
// attributes, sprites, audio, particles. Draws, sounds and emitted particles become console lines.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float time;
		public static float deltaTime;
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1;
	}

	public static class Application
	{
		public static bool isPlaying;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("warning: " + message);
		}
	}

	public static class Gizmos
	{
		public static Color color;

		public static void DrawWireSphere(Vector3 center, float radius)
		{
			Console.WriteLine("gizmo: wire sphere " + color + " at " + center + " radius " + radius);
		}
	}

	public class SpaceAttribute : Attribute
	{
		public SpaceAttribute(float height)
		{
		}
	}

	public class SerializeField : Attribute
	{
	}

	public class RequireComponent : Attribute
	{
		public RequireComponent(Type first, Type second)
		{
		}
	}

	public class SpriteRenderer : Component
	{
		public SpriteRenderer()
		{
			color = Color.white;
		}

		public Color color { get; set; }
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Component
	{
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			Console.WriteLine("sound: " + clip.name + " at volume " + volumeScale.ToString("F2"));
		}
	}

	public class ParticleSystem : Component
	{
		public int particleCount;

		public void Emit(int count)
		{
			particleCount += count;
			Console.WriteLine("particles: " + count + " " + name + " at " + transform.position);
		}
	}

	/// <summary>
	/// One frame: Awake for every behaviour that has not had it, then Start, then the fixed steps that the scaled
	/// frame time holds (FixedUpdate, then physics), then coroutines and Update.
	/// </summary>
	public static class EngineLoop
	{
		public const float FrameTime = 0.02f;
		private static float _fixedTime;

		public static void Frame()
		{
			Application.isPlaying = true;
			foreach (var behaviour in Behaviours())
			{
				if (!behaviour.Awoken)
				{
					behaviour.Awoken = true;
					behaviour.Call("Awake", null);
				}
			}

			foreach (var behaviour in Behaviours())
			{
				if (!behaviour.Started)
				{
					behaviour.Started = true;
					behaviour.Call("Start", null);
				}
			}

			Time.deltaTime = FrameTime * Time.timeScale;
			var frameTime = Time.time + Time.deltaTime;
			while (_fixedTime + Time.fixedDeltaTime <= frameTime)
			{
				Time.time = _fixedTime += Time.fixedDeltaTime;
				foreach (var behaviour in Behaviours())
				{
					behaviour.Call("FixedUpdate", null);
				}

				Physics.Simulate(Time.fixedDeltaTime);
			}

			Time.time = frameTime;
			foreach (var behaviour in Behaviours())
			{
				behaviour.StepCoroutines();
				behaviour.Call("Update", null);
			}
		}

		/// <summary>Destroys the whole scene and sets the clock back, as loading a new scene would.</summary>
		public static void Clear()
		{
			foreach (var gameObject in GameObject.All.ToArray())
			{
				Object.Destroy(gameObject);
			}

			Time.time = _fixedTime = 0;
			Time.timeScale = 1;
		}

		private static List<MonoBehaviour> Behaviours()
		{
			var behaviours = new List<MonoBehaviour>();
			foreach (var gameObject in GameObject.All.ToArray())
			{
				foreach (var component in gameObject.Components)
				{
					if (component is MonoBehaviour)
					{
						behaviours.Add((MonoBehaviour)component);
					}
				}
			}

			return behaviours;
		}
	}
}
