/// <summary>
/// What a level's goal counts: seconds in the air, flips, broken bones, or the best speed.
/// </summary>
public enum GoalType
{
	Air,
	Flips,
	Bones,
	Velocity
}
