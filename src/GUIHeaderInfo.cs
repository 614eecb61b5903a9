/// <summary>
/// Three header kinds: COSTUME as 0, DOODLE as 1, and TRACK as 2.
/// </summary>
public enum GUIHeaderInfo
{
	COSTUME,
	DOODLE,
	TRACK
}
