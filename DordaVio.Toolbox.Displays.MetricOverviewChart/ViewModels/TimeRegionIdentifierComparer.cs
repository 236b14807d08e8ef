/*
 * Treats time regions as equal when they share an Identifier and ignores every other field; one
 * shared Instance serves all callers because the comparer holds no state.
 */
using System.Collections.Generic;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{
	public class TimeRegionIdentifierComparer : IEqualityComparer<TimeRegion>
	{
		public static TimeRegionIdentifierComparer Instance
		{
			get { return s_instance; }
		}

		public bool Equals(TimeRegion first, TimeRegion second)
		{
			bool equal = false;
			// The same reference, including two nulls, is equal; one null and one non-null are
			// not.
			if (ReferenceEquals(first, second))
			{
				equal = true;
			}
			else if ((first != null) && (second != null))
			{
				if (first.Identifier == second.Identifier)
				{
					equal = true;
				}
			}

			return equal;
		}

		public int GetHashCode(TimeRegion obj)
		{
			return obj.Identifier.GetHashCode();
		}

		private static readonly TimeRegionIdentifierComparer s_instance =
			new TimeRegionIdentifierComparer();

	}
}
