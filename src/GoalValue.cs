/// <summary>
/// The current goal's progress.
/// </summary>
public class GoalValue
{
	#region Properties

	public float Value { get; private set; }

	#endregion

	#region Methods

	public void Add(float value)
	{
		Value += value;
	}

	public void Set(float value)
	{
		Value = value;
	}

	#endregion
}
