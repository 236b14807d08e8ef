using System.Diagnostics;
using System.Windows.Media;

using Qualefen.UI;

using DordaVio;
using DordaVio.DataAccess;

using System.Windows;

namespace DordaVio.Toolbox.TelemetryConverter.UI
{
  public sealed class AboutBoxViewModel
  {
    public AboutBoxViewModel(ImageSource image)
    {
      DordaVio.VersionInfoHelper.GetAppVersionInfo(out string productName, out string productVersion, out string informationalVersion, out string copyright);
      
      // Title comes from the Windows Forms application product name, not from the out values of
      // GetAppVersionInfo.
      Title = System.Windows.Forms.Application.ProductName;
      Version = informationalVersion;
      Copyright = copyright;

      // Data Access Version
      FileVersionInfo dataAccessVersion = VersionInformation.GetVersionInformation();
      // When no version information is returned, DataAccessTitle and DataAccessVersion stay null,
      // and OnCopy then writes a second line holding only a space.
      if (dataAccessVersion != null)
      {
        DataAccessTitle = dataAccessVersion.ProductName;
        DataAccessVersion = VersionInfoHelper.FormatFullVersionNumber(dataAccessVersion.ProductMajorPart,
          dataAccessVersion.ProductMinorPart,
          dataAccessVersion.ProductBuildPart,
          dataAccessVersion.ProductPrivatePart);
      }

      CopyCommand = new SimpleCommand(OnCopy);
      // The command parameter is the window to close, so the view must bind it to its own window.
      CloseCommand = new SimpleCommand<Window>(OnClose);

      Image = image;
    }

    #region Properties

    public string Title { get; }

    public string Version { get; }

    public string DataAccessTitle { get; }

    public string DataAccessVersion { get; }

    public string Copyright { get; }

    public SimpleCommand CopyCommand { get; }

    public SimpleCommand<Window> CloseCommand { get; }

    public ImageSource Image { get; }

    #endregion

    #region Command Delegates

    private void OnCopy()
    {
      System.Text.StringBuilder buf = new System.Text.StringBuilder();
      buf.AppendLine(
        string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}", Title,
          Version));
      buf.AppendLine(
        string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
          DataAccessTitle, DataAccessVersion));
      // This replaces the clipboard text with two lines, each ending in a newline.
      Clipboard.SetText(buf.ToString());
    }

    private void OnClose(Window window)
    {
      window.Close();
    }

    #endregion
  }
}
