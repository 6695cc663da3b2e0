/// <summary>
/// The player's data: the current goal's progress.
/// </summary>
public class UserData
{
	#region Fields

	public readonly GoalValue GoalValue = new GoalValue();

	#endregion
}
