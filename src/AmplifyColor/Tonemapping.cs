/*
 * Lists four tonemapping choices, with Disabled as 0 and FilmicACES as 3.
 */
namespace AmplifyColor
{
	public enum Tonemapping
	{
		Disabled,
		Photographic,
		FilmicHable,
		FilmicACES
	}
}
