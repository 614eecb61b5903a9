/// <summary>
/// Seven collectible kinds, from PICKUP as 0 to VINYL as 6.
/// </summary>
public enum CollectibleTypes
{
	PICKUP,
	STATION,
	RECORDING,
	CLUES,
	TAPE,
	PHOTO,
	VINYL
}
