/// <summary>
/// Seven values; FRONT is 0 and CROSS is 6, in declared order.
/// </summary>
public enum BonusPiecesType
{
    FRONT,
	MIDDLE,
	BACK,
	CUT,
	BLACK,
	WHITE,
	CROSS
}
