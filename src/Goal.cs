using UnityEngine;

/// <summary>
/// The level's goal. For Bones, Additional names the part Desc that counts, or is empty for any part.
/// </summary>
public class Goal : MonoBehaviour
{
	#region Fields

	public GoalType Type;
	public string Additional;

	#endregion
}
