/// <summary>
/// The application's state that outlives a level.
/// </summary>
public static class App
{
	#region Fields

	public static readonly UserData UserData = new UserData();

	#endregion
}
