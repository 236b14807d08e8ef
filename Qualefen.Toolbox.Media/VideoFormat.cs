namespace Qualefen.Toolbox.Media
{
	/// <summary>
	/// Video encodings a clip can be transcoded to.
	/// </summary>
	public enum VideoFormat
	{
		H264,
	}
}
