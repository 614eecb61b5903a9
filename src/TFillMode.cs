/// <summary>
/// Six fill modes; SingleColor is 0 and StretchedTexture is 5, in order.
/// </summary>
public enum TFillMode
{
	SingleColor,
	VerticalGradient,
	HorizontalGradient,
	QuadGradient,
	ProjectedTexture,
	StretchedTexture
}
