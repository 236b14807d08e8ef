/*
 * Selects whether straights, corners or both are used.
 */
namespace DordaVio.Toolbox.Metrics
{
	public enum SegmentsMode
	{
		Straights, Corners, Both
	}
}
