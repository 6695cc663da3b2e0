namespace ReplaySystem
{
	/// <summary>
	/// One recorded call: its time since recording started, the object's path, the method and its parameter.
	/// </summary>
	public class ReplayEvent
	{
		#region Fields

		public readonly float Time;
		public readonly string Path;
		public readonly string Method;
		public readonly string Parameter;

		#endregion

		#region Methods

		public ReplayEvent(float time, string path, string method, string parameter)
		{
			Time = time;
			Path = path;
			Method = method;
			Parameter = parameter;
		}

		#endregion
	}
}
