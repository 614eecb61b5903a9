/// <summary>
/// Internal enum of four difficulties, EASY as 0 through DIRECTORS_CUT as 3.
/// </summary>
internal enum GameDifficulty
{
	EASY,
	NORMAL,
	ORIGINAL,
	DIRECTORS_CUT
}
