/// <summary>
/// Five interaction kinds; DEFAULT is 0 and CLUE is 4, in order.
/// </summary>
public enum InteractType
{
	DEFAULT,
	PLAYER,
	MONSTER,
	INTERACT,
	CLUE
}
