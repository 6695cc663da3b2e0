using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ReplaySystem
{
	/// <summary>
	/// Records calls on scene objects, by the object's path and the time since recording started, and plays
	/// them back: each method, with its parameter, is sent again to the object at that path at the same offset.
	/// </summary>
	public class ReplayManager : MonoBehaviour
	{
		#region Fields

		private readonly List<ReplayEvent> _events = new List<ReplayEvent>();
		private float _startTime;

		#endregion

		#region Properties

		public bool IsRecording { get; private set; }

		public bool IsPlaying { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// The path from the root, "/root/child/...", as GameObject.Find reads it back.
		/// </summary>
		public static string GetGameObjectPath(Transform transform)
		{
			var path = "/" + transform.name;
			while (transform.parent != null)
			{
				transform = transform.parent;
				path = "/" + transform.name + path;
			}

			return path;
		}

		public void StartRecording()
		{
			_events.Clear();
			_startTime = Time.time;
			IsRecording = true;
		}

		public void AddEvent(string path, string method, string parameter = null)
		{
			_events.Add(new ReplayEvent(Time.time - _startTime, path, method, parameter));
		}

		/// <summary>
		/// Stops recording and plays the recorded events from now on.
		/// </summary>
		public void Play()
		{
			IsRecording = false;
			IsPlaying = true;
			StopAllCoroutines();
			StartCoroutine(PlayCoroutine());
		}

		#endregion

		#region Private methods

		/// <summary>
		/// An event whose path no longer leads to an object is passed over.
		/// </summary>
		private IEnumerator PlayCoroutine()
		{
			var startTime = Time.time;
			foreach (var replayEvent in _events)
			{
				while (Time.time - startTime < replayEvent.Time)
				{
					yield return null;
				}

				var target = GameObject.Find(replayEvent.Path);
				if (target != null)
				{
					target.SendMessage(replayEvent.Method, replayEvent.Parameter);
				}
			}

			IsPlaying = false;
		}

		#endregion
	}
}
