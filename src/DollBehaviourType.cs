/// <summary>
/// What the doll's muscles do: Relax first, so a new doll is relaxed.
/// </summary>
public enum DollBehaviourType
{
	Relax,
	Defence,
	Fly,
	OnVehicle
}
