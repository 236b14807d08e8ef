/*
 * Exposes a two-column table as a dictionary of outing properties, reading column 0 as the name
 * and column 1 as the value.
 */
using System.Collections.Generic;

namespace DordaVio.Toolbox.Metrics.Export
{
	internal class OutingInfoTable : Table
	{
		/// <summary>
		/// Built on the first read of Properties and then kept, so rows added afterwards are not
		/// seen.
		/// </summary>
		private Dictionary<string, string> m_properties;

		/// <summary>
		/// Always horizontal, with one header column.
		/// </summary>
		internal OutingInfoTable(string name)
			: base(name, true, 1)
		{
		}

		public Dictionary<string, string> Properties
		{
			get
			{
				if (m_properties == null)
				{
					m_properties = new Dictionary<string, string>();
					TableCell[,] cells = GetCells(true);
					int rowCount = cells.GetLength(0);
					for (int i = 0; i < rowCount; ++i)
					{
						// Dictionary.Add throws on a repeated property name.
						m_properties.Add(cells[i, 0].Text, cells[i,1].Text);
					}
				}
				return m_properties;
			}
		}
	}
}
