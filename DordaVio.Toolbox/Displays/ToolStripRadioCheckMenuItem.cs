using System.Drawing;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays {
  /// <summary>Represents an item on a <see cref="ToolStripDropDownMenu"/>.</summary>
  public class ToolStripRadioCheckMenuItem: ToolStripMenuItem {
    /// <inheritdoc cref="ToolStripMenuItem(string,Image,System.EventHandler,string)"/>
    public ToolStripRadioCheckMenuItem() {
    }

    /// <inheritdoc cref="ToolStripMenuItem(string,Image,System.EventHandler,string)"/>
    public ToolStripRadioCheckMenuItem(string text)
      : base(text) {
    }

    /// <inheritdoc cref="ToolStripMenuItem(string,Image,System.EventHandler,string)"/>
    public ToolStripRadioCheckMenuItem(Image image)
      : base(image) {
    }

    /// <inheritdoc cref="ToolStripMenuItem(string,Image,System.EventHandler,string)"/>
    public ToolStripRadioCheckMenuItem(string text, Image image)
      : base(text, image) {
    }

    /// <inheritdoc cref="ToolStripMenuItem(string,Image,System.EventHandler,string)"/>
    public ToolStripRadioCheckMenuItem(string text, Image image, System.EventHandler onClick)
      : base(text, image, onClick) {
    }

    /// <inheritdoc cref="ToolStripMenuItem(string,Image,ToolStripItem[])"/>
    public ToolStripRadioCheckMenuItem(string text, Image image, params ToolStripItem[] dropDownItems)
      : base(text, image, dropDownItems) {
    }

    /// <inheritdoc cref="ToolStripMenuItem(string,Image,System.EventHandler,string)"/>
    public ToolStripRadioCheckMenuItem(string text, Image image, System.EventHandler onClick, string name)
      : base(text, image, onClick, name) {
    }

    /// <inheritdoc cref="ToolStripMenuItem(string,Image,System.EventHandler,string)"/>
    public ToolStripRadioCheckMenuItem(string text, Image image, System.EventHandler onClick, Keys shortcutKeys)
      : base(text, image, onClick, shortcutKeys) {
    }
  }
}
