/// <summary>
/// Five scan states, numbered from SCAN as 0 to CANNOT as 4, in order.
/// </summary>
public enum ScanStates
{
	SCAN,
	SCANNING,
	NOTHING,
	FOUND,
	CANNOT
}
