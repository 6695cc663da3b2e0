using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the Ground colliders that its body touches, so that it can tell whether it lies on the ground.
/// </summary>
public class GroundDedector : MonoBehaviour
{
	#region Fields

	private readonly List<Collider> _grounds = new List<Collider>();

	#endregion

	#region Properties

	public Rigidbody Rigidbody { get; private set; }

	#endregion

	#region Methods

	protected virtual void Awake()
	{
		Rigidbody = GetComponent<Rigidbody>();
	}

	protected virtual void OnCollisionEnter(Collision collision)
	{
		if (collision.collider.GetComponent<Ground>() != null && !_grounds.Contains(collision.collider))
		{
			_grounds.Add(collision.collider);
		}
	}

	protected virtual void OnCollisionExit(Collision collision)
	{
		_grounds.Remove(collision.collider);
	}

	public bool CheckForGrounded()
	{
		return _grounds.Count > 0;
	}

	#endregion
}
