using System;
using System.Drawing;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// Defines a host control with basic colours customisation.
	/// </summary>
	public sealed class ControlHost : Control
	{
		private Color m_gridColor = Color.Empty;

		/// <summary>
		/// Gets or sets the grid color.
		/// </summary>
		/// <value>The color of the grid.</value>
		public Color GridColor
		{
			get
			{
				return m_gridColor;
			}
			set
			{
				// The event is raised only when the colour actually differs, so assigning the same
				// value twice raises nothing.
				if (m_gridColor != value)
				{
					m_gridColor = value;
					OnGridColorChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when the grid color changes.
		/// </summary>
		public event EventHandler GridColorChanged;

		/// <summary>
		/// Raises GridColorChanged with no data; the sender is always this host.
		/// </summary>
		private void OnGridColorChanged()
		{
			if (GridColorChanged != null)
			{
				GridColorChanged(this, EventArgs.Empty);
			}
		}
	}
}
