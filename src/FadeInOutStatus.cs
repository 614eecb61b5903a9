/// <summary>
/// Seven fade states; In is 0 and InOutAfterCollision is 6, in order.
/// </summary>
public enum FadeInOutStatus
{
	In,
	Out,
	InOut,
	In_OutAfterCollision,
	InAfterCollision,
	OutAfterCollision,
	InOutAfterCollision
}
