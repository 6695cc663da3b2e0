// Stand-in for the Unity engine's objects, components and coroutines: only what is called. Messages such as Awake
// are sent by name, and a destroyed object equals null, as in Unity.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private bool _destroyed;

		public virtual string name { get; set; }

		/// <summary>
		/// Destroys at once, unlike Unity, which waits for the end of the frame; a destroyed
		/// GameObject's child objects stay alive here, while Unity destroys them too.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj == null)
			{
				return;
			}

			var gameObject = obj as GameObject;
			if (gameObject != null)
			{
				foreach (var component in gameObject.Components.ToArray())
				{
					Destroy(component);
				}

				GameObject.All.Remove(gameObject);
			}
			else
			{
				var component = (Component)obj;
				component.gameObject.Components.Remove(component);
				if (component is MonoBehaviour)
				{
					((MonoBehaviour)component).Call("OnDestroy", null);
				}
			}

			obj._destroyed = true;
		}

		public static bool operator ==(Object a, Object b)
		{
			var aNull = ReferenceEquals(a, null) || a._destroyed;
			var bNull = ReferenceEquals(b, null) || b._destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public Rigidbody rigidbody
		{
			get { return GetComponent<Rigidbody>(); }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		public void SendMessage(string method, object value = null)
		{
			gameObject.SendMessage(method, value);
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> All = new List<GameObject>();
		internal readonly List<Component> Components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			activeSelf = true;
			transform = AddComponent<Transform>();
			All.Add(this);
		}

		public Transform transform { get; private set; }

		public bool activeSelf { get; private set; }

		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		/// <summary>
		/// The new behaviour gets Awake on the next EngineLoop.Frame, unlike Unity, which calls
		/// Awake inside AddComponent on an active object.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			Components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (var component in Components)
			{
				if (component is T)
				{
					return (T)component;
				}
			}

			return null;
		}

		/// <summary>Sends the message to every MonoBehaviour on this object.</summary>
		public void SendMessage(string method, object value = null)
		{
			// A method no behaviour has is ignored silently, where Unity's SendMessage by default
			// logs an error when nothing receives it.
			foreach (var component in Components.ToArray())
			{
				if (component is MonoBehaviour)
				{
					((MonoBehaviour)component).Call(method, value);
				}
			}
		}

		/// <summary>Finds an object by its path from a root, "/root/child".</summary>
		public static GameObject Find(string path)
		{
			// Inactive objects are found too, unlike Unity's GameObject.Find; a name without the
			// leading slash finds nothing here, where Unity searches every object for it.
			foreach (var gameObject in All)
			{
				var prefix = "/" + gameObject.name;
				if (gameObject.transform.parent != null || !(path + "/").StartsWith(prefix + "/"))
				{
					continue;
				}

				var found = path == prefix ? gameObject.transform : gameObject.transform.Find(path.Substring(prefix.Length + 1));
				if (found != null)
				{
					return found.gameObject;
				}
			}

			return null;
		}
	}

	/// <summary>Places by translation only: a child's position is its parent's plus its local position.</summary>
	public class Transform : Component
	{
		private readonly List<Transform> _children = new List<Transform>();
		private Transform _parent;

		public Vector3 localPosition;
		public Vector3 localEulerAngles;

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.position + localPosition; }
			set { localPosition = _parent == null ? value : value - _parent.position; }
		}

		/// <summary>Keeps the world position, as Unity does.</summary>
		public Transform parent
		{
			get { return _parent; }
			set
			{
				var worldPosition = position;
				if (_parent != null)
				{
					_parent._children.Remove(this);
				}

				_parent = value;
				if (value != null)
				{
					value._children.Add(this);
				}

				position = worldPosition;
			}
		}

		public int childCount
		{
			get { return _children.Count; }
		}

		public Transform GetChild(int index)
		{
			return _children[index];
		}

		public Transform Find(string path)
		{
			var found = this;
			foreach (var childName in path.Split('/'))
			{
				found = found._children.Find(child => child.name == childName);
				if (found == null)
				{
					return null;
				}
			}

			return found;
		}
	}

	public class MonoBehaviour : Component
	{
		private readonly List<Coroutine> _coroutines = new List<Coroutine>();
		internal bool Awoken;
		internal bool Started;

		/// <summary>Runs the routine to its first yield now, then on later frames.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine { Routine = routine };
			_coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		public void StopAllCoroutines()
		{
			_coroutines.Clear();
		}

		/// <summary>Calls the method of that name, public or not, with the value where it takes one.</summary>
		internal void Call(string method, object value)
		{
			var info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (info != null)
			{
				info.Invoke(this, info.GetParameters().Length == 0 ? null : new[] { value });
			}
		}

		internal void StepCoroutines()
		{
			foreach (var coroutine in _coroutines.ToArray())
			{
				if (_coroutines.Contains(coroutine) && Time.time >= coroutine.ResumeAt)
				{
					Step(coroutine);
				}
			}
		}

		private void Step(Coroutine coroutine)
		{
			if (!coroutine.Routine.MoveNext())
			{
				_coroutines.Remove(coroutine);
				return;
			}

			var wait = coroutine.Routine.Current as WaitForSeconds;
			coroutine.ResumeAt = Time.time + (wait == null ? 0 : wait.Seconds);
		}
	}

	public sealed class Coroutine
	{
		internal IEnumerator Routine;
		internal float ResumeAt;
	}

	public sealed class WaitForSeconds
	{
		internal readonly float Seconds;

		public WaitForSeconds(float seconds)
		{
			Seconds = seconds;
		}
	}
}
