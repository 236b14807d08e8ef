/*
 * Checks how AdvancedMathSettingsHelper stores script folders by their usage. Each test builds its
 * folder paths from the temp folder plus a new GUID, so stored folders cannot clash between runs.
 * The first test adds one all-workbooks folder and one this-workbook folder, then builds a second
 * helper to see which of them is read back. The second test counts AdvancedMathFoldersChanged
 * events as a workbook folder's build flag is changed and saved twice. The static constructor sets
 * the first-run setting before either test creates a helper.
 */
using System;
using System.IO;
using DordaVio.Toolbox.AdvancedMath;
using Xunit;

namespace AdvancedMath.Tests
{
	/// <summary>
	/// Script folders for all workbooks are kept in the user's settings (as XML texts), apart from
	/// the folders of one workbook, which travel with the workbook.
	/// </summary>
	[Collection("Advanced Math manager")]
	public class SettingsTests
	{
		static SettingsTests()
		{
			DordaVio.Toolbox.AdvancedMath.Properties.Settings.Default.AdvancedMathFirstRun = false;
		}

		[Fact]
		public void FolderForAllWorkbooksIsReadBackFromTheUserSettingsAndAWorkbookFolderIsNot()
		{
			string all = Path.Combine(Path.GetTempPath(), "AdvancedMath.Tests.All." + Guid.NewGuid().ToString("N"));
			string workbook = Path.Combine(Path.GetTempPath(), "AdvancedMath.Tests.Workbook." + Guid.NewGuid().ToString("N"));
			var settings = new AdvancedMathSettingsHelper();
			settings.AddFolder(new FolderProperties("All", all) { Build = FolderProperties.BuildFolder.No });
			settings.AddFolder(new FolderProperties("Workbook", workbook) { FolderUse = FolderProperties.FolderUsage.ThisWorkbook });
			try
			{
				// A fresh helper loads from the stored settings, so these checks see what was
				// written, not the first helper's list.
				var next = new AdvancedMathSettingsHelper();

				FolderProperties folder = next.Folders.Find(f => f.Source == all);
				// The All folder was added without a usage, so AllWorkbooks is the usage it is
				// read back with.
				Assert.Equal(FolderProperties.FolderUsage.AllWorkbooks, folder.FolderUse);
				Assert.Equal(FolderProperties.BuildFolder.No, folder.Build);
				Assert.DoesNotContain(next.Folders, f => f.Source == workbook);
			}
			finally
			{
				// Only the all-workbooks folder is removed, because the workbook folder was just
				// shown not to be read back from the user settings.
				settings.RemoveFolder(new FolderProperties("All", all));
			}
		}

		[Fact]
		public void EveryChangeOfAWorkbookFolderBuildFlagIsSignalled()
		{
			string workbook = Path.Combine(Path.GetTempPath(), "AdvancedMath.Tests.Workbook." + Guid.NewGuid().ToString("N"));
			var settings = new AdvancedMathSettingsHelper();
			settings.AddFolder(new FolderProperties("Workbook", workbook) { FolderUse = FolderProperties.FolderUsage.ThisWorkbook });
			int changes = 0;
			settings.AdvancedMathFoldersChanged += (sender, e) => changes++;

			settings.Folders.Find(f => f.Source == workbook).Build = FolderProperties.BuildFolder.No;
			settings.UpdateSettings();
			settings.Folders.Find(f => f.Source == workbook).Build = FolderProperties.BuildFolder.Yes;
			settings.UpdateSettings();

			// Each UpdateSettings follows a change of the flag (first to No, then to Yes), so two
			// events are expected.
			Assert.Equal(2, changes);
		}
	}
}
