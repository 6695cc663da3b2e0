using UnityEngine;

/// <summary>
/// A particle effect that sprays its ParticleSystem where it is told to, more particles for a larger amount.
/// </summary>
public class ParticleEffect : MonoBehaviour
{
	#region Fields

	public int ParticlesPerAmount = 1000;

	private ParticleSystem _particleSystem;

	#endregion

	#region Methods

	private void Awake()
	{
		_particleSystem = GetComponent<ParticleSystem>();
	}

	/// <summary>
	/// Emits around the position, up to radius away, at least one particle.
	/// </summary>
	public void Emit(Vector3 position, float radius, float amount)
	{
		transform.position = position + new Vector3(Random.Range(-radius, radius), Random.Range(-radius, radius));
		_particleSystem.Emit(1 + (int)(amount * ParticlesPerAmount));
	}

	#endregion
}
