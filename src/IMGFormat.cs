/// <summary>
/// Two image formats, Tga as 0 and Jpg as 1, with Tga the default.
/// </summary>
public enum IMGFormat
{
	Tga,
	Jpg
}
