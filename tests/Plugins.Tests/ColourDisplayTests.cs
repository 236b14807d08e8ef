using System;
using System.IO;
using System.Linq;
using AnalysisHost.Model;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.Colour;
using DordaVio.Toolbox.Displays.Colour.ViewModels;
using Xunit;

namespace Plugins.Tests
{
	/// <summary>
	/// The Color display's model (DordaVio.Toolbox.Displays.Colour) over the host stand-in's model: a data selection's item and
	/// the cells coloured by a channel's value. (The item handler joins a task only through DordaVio.Toolbox's
	/// ChannelPropertyFactory, which needs the native host's factory.)
	/// </summary>
	public class ColourDisplayTests : IDisposable
	{
		// Colours 0xFF0000FF, 0xFFFF0000 and 0xFF00FF00 at 1, 2 and 3 s.
		private const string Outing = "time Colour\n1.0 4278190335\n2.0 4294901760\n3.0 4278255360\n";

		private readonly string m_file = Path.GetTempFileName();
		private readonly ADM m_adm = new HostADM();
		private readonly Task m_task;
		private readonly DataSelectionItem m_item;

		public ColourDisplayTests()
		{
			File.WriteAllText(m_file, Outing);
			m_task = m_adm.Tasks.AddNew();
			DataSelection dataSelection = m_task.AddDataSelection();
			dataSelection.Outing = new HostOutingFactory().GetOuting(m_file);
			m_item = new DataSelectionItem(dataSelection, new DataSelectionItemHandler());
		}

		public void Dispose()
		{
			m_adm.Dispose();
			File.Delete(m_file);
		}

		private ChannelViewModel NewCell()
		{
			return new ChannelViewModel(m_item, m_item.DataSelection.ChannelNames.Single(n => n.Name == "Colour"));
		}

		[Fact]
		public void CellShowsTheChannelValueAtTheCursorAsItsColour()
		{
			ChannelViewModel cell = NewCell();

			cell.UpdateCursorTime(Time.FromSeconds(2.0));

			Assert.Equal(0xFFFF0000u, cell.Value);
		}

		[Fact]
		public void CellOutsideTheDataTakesThePreviousSampleElseTheNext()
		{
			ChannelViewModel cell = NewCell();

			cell.UpdateCursorTime(Time.FromSeconds(5.0));
			Assert.Equal(0xFF00FF00u, cell.Value);

			cell.UpdateCursorTime(Time.FromSeconds(0.0));
			Assert.Equal(0xFF0000FFu, cell.Value);
		}

		[Fact]
		public void CellAtTheSameCursorShowsTheChangedDataOfItsChannel()
		{
			string other = Path.GetTempFileName();
			File.WriteAllText(other, "time Colour\n1.0 4278190335\n2.0 4278255360\n");
			ChannelViewModel cell = NewCell();
			cell.UpdateCursorTime(Time.FromSeconds(2.0));
			// As the display does: every cell is read again at the cursor when a cell's data changes.
			cell.ChannelDataChanged += (sender, e) => cell.UpdateCursorTime(Time.FromSeconds(2.0));

			m_item.DataSelection.Outing = new HostOutingFactory().GetOuting(other);

			Assert.Equal(0xFF00FF00u, cell.Value);
			File.Delete(other);
		}

		[Fact]
		public void CellAtTheSameCursorShowsTheChannelOfItsNewItem()
		{
			string other = Path.GetTempFileName();
			File.WriteAllText(other, "time Colour\n1.0 4278190335\n2.0 4278255360\n");
			DataSelection dataSelection = m_task.AddDataSelection();
			dataSelection.Outing = new HostOutingFactory().GetOuting(other);
			ChannelViewModel cell = NewCell();
			cell.UpdateCursorTime(Time.FromSeconds(2.0));

			cell.DataSelectionItem = new DataSelectionItem(dataSelection, new DataSelectionItemHandler());
			cell.UpdateCursorTime(Time.FromSeconds(2.0));

			Assert.Equal(0xFF00FF00u, cell.Value);
			File.Delete(other);
		}

		[Fact]
		public void ItemLetsGoOfItsDataSelectionWhenItEnds()
		{
			Assert.Equal(m_item.DataSelection.Outing.Caption, m_item.OutingCaption);

			m_task.RemoveDataSelection(0);

			Assert.Null(m_item.DataSelection);
		}
	}
}
