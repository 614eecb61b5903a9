/// <summary>
/// Six shadow levels, from OFF as 0 to HIGHEST as 5, in order.
/// </summary>
public enum PresetShadowQuality
{
	OFF,
	LOWEST,
	LOW,
	MEDIUM,
	HIGH,
	HIGHEST
}
