/// <summary>
/// Four requirement kinds: MIN, MAX, AND, NAND, numbered 0 to 3.
/// </summary>
public enum BonusRequirementType
{
    MIN,
	MAX,
	AND,
	NAND,
}
