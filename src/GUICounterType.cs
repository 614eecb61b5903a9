/// <summary>
/// Five counter kinds, KEY as 0 through CLUES as 4, in order.
/// </summary>
public enum GUICounterType
{
	KEY,
	REEL,
	BOTTLE,
	CHALK,
	CLUES
}
