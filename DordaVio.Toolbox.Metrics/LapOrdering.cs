/*
 * The direction in which laps are ordered: ascending or descending.
 */
namespace DordaVio.Toolbox.Metrics
{
	public enum LapOrdering
	{
		Ascending,
		Descending
	}
}
