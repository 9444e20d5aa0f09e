namespace VelviNex.UI
{
	/// <summary>
	/// The classes of text that the theme's typography settings are given for.
	/// </summary>
	public enum TypographyClass
	{
		Base,
		Header,
		Subheader,
		Title,
		Subtitle,
		Body,
		Caption
	}
}
