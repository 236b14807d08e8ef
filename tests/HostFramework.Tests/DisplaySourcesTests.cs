using System;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using Xunit;

namespace HostFramework.Tests
{
	/// <summary>
	/// The host's source objects (DordaVio.Host) over the host stand-in's model: the task and data selection
	/// a display is shown, and what happens when those end.
	/// </summary>
	public class DisplaySourcesTests
	{
		[Fact]
		public void SingleDataSelectionSourcePicksTheDatumAgainWhenItsSelectionIsRemoved()
		{
			Task task = TimeDisplaysTests.NewTask(null);
			DataSelection second = task.AddDataSelection();
			using (var source = new SingleDataSelectionDisplaySource { Source = task.ADM, TaskIndex = 0 })
			{
				int terminating = 0;
				source.DataSelectionTerminating += (sender, e) => terminating++;
				Assert.Same(task.DataSelections[task.DatumIndex], source.DataSelection);

				task.RemoveDataSelection(0);

				Assert.Equal(1, terminating);
				Assert.Same(second, source.DataSelection);
			}
		}

		[Fact]
		public void DisplaySourceLetsGoOfTaskAndADMWhenTheADMEnds()
		{
			Task task = TimeDisplaysTests.NewTask(null);
			var source = new DisplaySource { Source = task.ADM, TaskIndex = 0 };
			int taskChanged = 0;
			source.TaskChanged += (sender, e) => taskChanged++;
			Assert.Same(task, source.Task);

			task.ADM.Dispose();

			Assert.Equal(1, taskChanged);
			Assert.Equal(-1, source.TaskIndex);
			Assert.Null(source.Task);
			Assert.Null(source.Source);
		}
	}
}
