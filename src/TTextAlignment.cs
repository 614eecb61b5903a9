/// <summary>
/// Three alignments, Left as 0, Center as 1, and Right as 2.
/// </summary>
public enum TTextAlignment
{
	Left,
	Center,
	Right
}
