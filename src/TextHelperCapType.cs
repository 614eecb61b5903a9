/// <summary>
/// Three capitalisation options, DEFAULT as 0, LOWER as 1, and UPPER as 2.
/// </summary>
public enum TextHelperCapType
{
	DEFAULT,
	LOWER,
	UPPER
}
