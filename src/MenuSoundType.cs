/// <summary>
/// Three menu sounds: CLICK as 0, CONFIRM as 1, and CANCEL as 2.
/// </summary>
public enum MenuSoundType
{
	CLICK,
	CONFIRM,
	CANCEL
}
