namespace DordaVio.Toolbox.Displays.MetricOverviewChart.Controls
{
	/// <summary>
	/// Data point with an index and an axis value.
	/// </summary>
	public interface IIndexedDataPoint
	{
		/// <summary>
		/// Gets or sets the index of the datapoint.
		/// </summary>
		/// <value>The index of the datapoint.</value>
		int Index { get; set; }
		/// <summary>
		/// Gets the X value backing this datapoint.
		/// </summary>
		/// <value>The X value backing this datapoint.</value>
		double AxisValue { get; }
	}
}
