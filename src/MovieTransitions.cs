/// <summary>
/// Four transition kinds, from CUT as 0 to CROSSFADE as 3, in order.
/// </summary>
public enum MovieTransitions
{
	CUT,
	FADE_BLACK,
	FADE_WHITE,
	CROSSFADE
}
