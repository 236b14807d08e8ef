/*
 * Shows a file path shortened from the left so it fits the current width: setting Path or resizing
 * calls UpdateText, which removes directory levels one at a time, joins the rest to the file name
 * through an ellipsis segment, and writes the first candidate narrower than ActualWidth to Text.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Qualefen.UI.Controls
{
   /// <summary>
   /// A text block to only show part of a path if the value is too long to be shown completely.
   /// </summary>
   public class PathTrimmingTextBlock : TextBlock
   {
      /// <summary>
      /// The property of the path.
      /// </summary>
      public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(PathTrimmingTextBlock), new UIPropertyMetadata(OnPathChanged));

      /// <summary>
      /// Gets or sets the path to display
      /// </summary>
      public string Path
      {
         get { return (string)GetValue(PathProperty); }
         set { SetValue(PathProperty, value); }
      }

      private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         ((PathTrimmingTextBlock)d).OnPathChanged();
      }

      private void OnPathChanged()
      {
         UpdateText();
      }

      protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
      {
         UpdateText();
         base.OnRenderSizeChanged(sizeInfo);
      }

      /// <summary>
      /// "..." plus the platform directory separator, set once in the constructor and placed
      /// between the kept directory prefix and the file name.
      /// </summary>
      private readonly string m_pathEllipsis;

      private void UpdateText()
      {
         // A null or empty Path skips trimming and is assigned to Text unchanged.
         string textToDisplay = Path;
         if (!string.IsNullOrEmpty(Path))
         {
            string fileName = System.IO.Path.GetFileName(Path);
            string directoryName = System.IO.Path.GetDirectoryName(Path);
            double maxWidth = ActualWidth;
            bool pathFitsIn;
            do
            {
               Size textSize = this.MeasureTextSize(textToDisplay);
               pathFitsIn = textSize.Width < maxWidth;
               if (!pathFitsIn)
               {
                  // Example: C:\a\b\c.txt becomes C:\a...\c.txt, then C:\...\c.txt; at the root
                  // GetDirectoryName yields null, giving ...\c.txt, which is not measured and may
                  // still be too wide. Before layout ActualWidth is 0, so every candidate fails
                  // and this last form results.
                  directoryName = System.IO.Path.GetDirectoryName(directoryName);
                  if (string.IsNullOrEmpty(directoryName))
                  {
                     textToDisplay = m_pathEllipsis + fileName;
                     break;
                  }
                  textToDisplay = directoryName + m_pathEllipsis + fileName;
               }
            }
            while (!pathFitsIn);
         }
         Text = textToDisplay;
      }

      public PathTrimmingTextBlock()
      {
         m_pathEllipsis = "..." + System.IO.Path.DirectorySeparatorChar;
      }
   }
}
