using UnityEngine;

/// <summary>
/// Marks a part of the vehicle, which the doll's vehicle probe looks for (on the collider or its parent).
/// </summary>
public class VehiclePart : MonoBehaviour
{
}
