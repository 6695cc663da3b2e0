using UnityEngine;

/// <summary>
/// Marks the level's ground, which the doll's ground probes look for.
/// </summary>
public class Ground : MonoBehaviour
{
}
