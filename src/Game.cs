using ReplaySystem;
using UnityEngine;

/// <summary>
/// The level's game object: its score panel, its goal (null in free play) and its replay recorder.
/// </summary>
public class Game : MonoBehaviour
{
	#region Fields

	public ScorePanel ScorePanel;
	public Goal Goal;
	public ReplayManager ReplayManager;

	#endregion

	#region Properties

	public static Game Instanse { get; private set; }

	#endregion

	#region Methods

	private void Awake()
	{
		Instanse = this;
	}

	#endregion
}
