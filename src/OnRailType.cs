/// <summary>
/// Four rail modes; NONE is 0, and the trailing comma is allowed.
/// </summary>
public enum OnRailType
{
	NONE,
	REPEAT,
	REPEAT_JUMP,
	BOUNCE,
}
