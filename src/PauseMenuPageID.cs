/// <summary>
/// Internal enum of five pause pages, OPTIONS as 0 through CLUES as 4.
/// </summary>
internal enum PauseMenuPageID
{
	OPTIONS,
	MEMORIES,
	LOADOUT,
	STATS,
	CLUES
}
