/// <summary>
/// Four focus targets, numbered from Abilities as 0 to Monster as 3.
/// </summary>
public enum HudFocusType
{
	Abilities,
	Doodles,
	Memories,
	Monster
}
