namespace Qualefen.Toolbox.Media
{
	/// <summary>
	/// Reports how far a copy has got, from 0 to 100.
	/// </summary>
	public delegate void ProgressHandler(MFCopyWrapper sender, uint percentComplete);
}
