namespace Qualefen.Toolbox.Media
{
	/// <summary>
	/// Audio encodings a clip can be transcoded to.
	/// </summary>
	public enum AudioFormat
	{
		AAC,
	}
}
