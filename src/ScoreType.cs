/// <summary>
/// Why points were scored: Damage is a plain hit.
/// </summary>
public enum ScoreType
{
	Damage,
	Air,
	Flip,
	BoneBreak
}
