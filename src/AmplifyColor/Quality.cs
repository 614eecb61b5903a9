/*
 * Declares two quality settings: Mobile (value 0) and Standard (value 1).
 */
namespace AmplifyColor
{
	public enum Quality
	{
		Mobile,
		Standard
	}
}
