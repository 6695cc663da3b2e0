using UnityEngine;

/// <summary>
/// Holds the scene's particle effects as its children and hands each out by name.
/// </summary>
public class ParticlesManager : MonoBehaviour
{
	#region Fields

	private static ParticlesManager _instance;

	#endregion

	#region Methods

	private void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// Null when the scene has no effect of that name.
	/// </summary>
	public static ParticleEffect Get(string name)
	{
		if (_instance == null)
		{
			return null;
		}

		var effect = _instance.transform.Find(name);
		if (effect == null)
		{
			return null;
		}

		return effect.GetComponent<ParticleEffect>();
	}

	#endregion
}
