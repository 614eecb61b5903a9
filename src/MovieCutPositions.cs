/// <summary>
/// Three cut positions, FRONT as 0, MIDDLE as 1, and BACK as 2.
/// </summary>
public enum MovieCutPositions
{
	FRONT,
	MIDDLE,
	BACK
}
