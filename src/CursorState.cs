/// <summary>
/// Seven cursor states; Disabled is 0, the default for the type.
/// </summary>
public enum CursorState
{
	Disabled,
	Focused,
	Unfocused,
	Killable,
	Chalk,
	Door,
	DoorLocked
}
