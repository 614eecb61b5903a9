/// <summary>
/// Five axis choices; None is 0, and XYZ is 4, the last value.
/// </summary>
public enum RandomMoveCoordinates
{
	None,
	XY,
	XZ,
	YZ,
	XYZ
}
