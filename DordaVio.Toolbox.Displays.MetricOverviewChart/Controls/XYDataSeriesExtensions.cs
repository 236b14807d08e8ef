/*
 * Lets callers treat any XyDataSeries as one of three cursor-value series controls,
 * FastLineSeriesCursorValue, FastScatterBitmapSeriesCursorValue and
 * FastColumnBitmapSeriesCursorValue, by casting and forwarding to the matching member. Each method
 * tries the types in that order and forwards to the first match. Any other series type, or a null
 * series since every as-cast then yields null, ends in InvalidCastException, so the NaN and -1
 * start values are always either overwritten or never returned.
 */
using System;
using DordaVio.Toolbox.Displays.MetricOverviewChart.Controls;
using Syncfusion.UI.Xaml.Charts;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.Controls
{
	static class XYDataSeriesExtensions
	{
		/// <summary>
		/// The range check is answered by the concrete series; which X range it tests is decided
		/// there, not here.
		/// </summary>
		public static bool IsXValueWithinRange( this XyDataSeries series, double value )
		{
			bool isWithinRange = false;

			var lineSeries = series as Controls.FastLineSeriesCursorValue;
			if( lineSeries != null )
			{
				isWithinRange = lineSeries.IsXValueWithinRange( value );
			}
			else
			{
				var scatterSeries = series as Controls.FastScatterBitmapSeriesCursorValue;
				if( scatterSeries != null )
				{
					isWithinRange = scatterSeries.IsXValueWithinRange( value );
				}
				else
				{
					var columnSeries = series as Controls.FastColumnBitmapSeriesCursorValue;
					if( columnSeries != null )
					{
						isWithinRange = columnSeries.IsXValueWithinRange( value );
					}
					else
					{
						throw new InvalidCastException( "Unrecognized XyDataSeries" );
					}
				}
			}

			return isWithinRange;
		}

		/// <summary>
		/// Index-to-X lookup forwarded as is; how an out-of-range index is handled is left to the
		/// concrete series.
		/// </summary>
		public static double GetXValueAtIndex( this XyDataSeries series, int index )
		{
			double xValue = double.NaN;

			var lineSeries = series as Controls.FastLineSeriesCursorValue;
			if( lineSeries != null )
			{
				xValue = lineSeries.GetXValueAtIndex( index );
			}
			else
			{
				var scatterSeries = series as Controls.FastScatterBitmapSeriesCursorValue;
				if( scatterSeries != null )
				{
					xValue = scatterSeries.GetXValueAtIndex( index );
				}
				else
				{
					var columnSeries = series as Controls.FastColumnBitmapSeriesCursorValue;
					if( columnSeries != null )
					{
						xValue = columnSeries.GetXValueAtIndex( index );
					}
					else
					{
						throw new InvalidCastException( "Unrecognized XyDataSeries" );
					}
				}
			}

			return xValue;
		}

		/// <summary>
		/// X-to-index lookup, answered entirely by the concrete series.
		/// </summary>
		public static int GetIndexOfXValue( this XyDataSeries series, double value )
		{
			int index = -1;

			var lineSeries = series as Controls.FastLineSeriesCursorValue;
			if( lineSeries != null )
			{
				index = lineSeries.GetIndexOfXValue( value );
			}
			else
			{
				var scatterSeries = series as Controls.FastScatterBitmapSeriesCursorValue;
				if( scatterSeries != null )
				{
					index = scatterSeries.GetIndexOfXValue( value );
				}
				else
				{
					var columnSeries = series as Controls.FastColumnBitmapSeriesCursorValue;
					if( columnSeries != null )
					{
						index = columnSeries.GetIndexOfXValue( value );
					}
					else
					{
						throw new InvalidCastException( "Unrecognized XyDataSeries" );
					}
				}
			}

			return index;
		}

		/// <summary>
		/// The Y value for an X value comes from the concrete series, so any rounding or matching
		/// of X is that series' own.
		/// </summary>
		public static double GetYValueBasedOnXValue( this XyDataSeries series, double xValue )
		{
			double yValue = double.NaN;

			var lineSeries = series as Controls.FastLineSeriesCursorValue;
			if( lineSeries != null )
			{
				yValue = lineSeries.GetYValueBasedOnXValue( xValue );
			}
			else
			{
				var scatterSeries = series as Controls.FastScatterBitmapSeriesCursorValue;
				if( scatterSeries != null )
				{
					yValue = scatterSeries.GetYValueBasedOnXValue( xValue );
				}
				else
				{
					var columnSeries = series as Controls.FastColumnBitmapSeriesCursorValue;
					if( columnSeries != null )
					{
						yValue = columnSeries.GetYValueBasedOnXValue( xValue );
					}
					else
					{
						throw new InvalidCastException( "Unrecognized XyDataSeries" );
					}
				}
			}

			return yValue;
		}

		/// <summary>
		/// Returns as soon as a type matches instead of storing a result, so reaching the throw
		/// means none of the three types matched.
		/// </summary>
		public static void SetCursorValue( this XyDataSeries series, double value )
		{
			var lineSeries = series as Controls.FastLineSeriesCursorValue;
			if( lineSeries != null )
			{
				lineSeries.CursorValue = value;
				return;
			}

			var scatterSeries = series as Controls.FastScatterBitmapSeriesCursorValue;
			if( scatterSeries != null )
			{
				scatterSeries.CursorValue = value;
				return;
			}

			var columnSeries = series as Controls.FastColumnBitmapSeriesCursorValue;
			if( columnSeries != null )
			{
				columnSeries.CursorValue = value;
				return;
			}

			throw new InvalidCastException( "Unrecognized XyDataSeries" );
		}
	}
}
