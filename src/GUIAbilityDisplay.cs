/// <summary>
/// LUCID is 0, the default for an unset field.
/// </summary>
public enum GUIAbilityDisplay
{
	LUCID,
	CHALK,
	REEL,
	MONSTER
}
