/// <summary>
/// LUCID is 0, the default for an unset field.
/// </summary>
public enum GUIAbilityDisplay
{
	LUCID,
	CHALK,
	REEL,
	MONSTER,
	// Other names the HUD code uses for the abilities (LUCID) list.
	NORMAL = LUCID,
	ABILITY = LUCID
}
