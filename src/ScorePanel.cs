using UnityEngine;

/// <summary>
/// Adds up the run's score and shows each line, its text or else its type, with the points.
/// </summary>
public class ScorePanel : MonoBehaviour
{
	#region Properties

	public int Score { get; private set; }

	#endregion

	#region Methods

	public void AddScore(int score, ScoreType type = ScoreType.Damage, string text = null)
	{
		Score += score;
		Debug.Log((string.IsNullOrEmpty(text) ? type.ToString() : text) + " +" + score);
	}

	#endregion
}
