using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Asks for the script folder a file is moved to: the folders are listed by name, and OK is
    /// possible once one is chosen.
    /// </summary>
    internal class MoveFileBrowser : Form
    {
        private readonly ListBox m_folders = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Name" };

        public MoveFileBrowser(List<FolderProperties> folders)
        {
            Text = "Move File";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 240);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = false, Anchor = AnchorStyles.Right, Location = new Point(158, 6) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right, Location = new Point(239, 6) };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            foreach (FolderProperties folder in folders)
            {
                m_folders.Items.Add(folder);
            }
            m_folders.SelectedIndexChanged += (sender, e) => ok.Enabled = m_folders.SelectedItem != null;
            m_folders.DoubleClick += (sender, e) =>
            {
                if (m_folders.SelectedItem != null)
                {
                    DialogResult = DialogResult.OK;
                }
            };

            Controls.Add(m_folders);
            Controls.Add(buttons);
        }

        /// <summary>
        /// The path of the chosen folder; null before one is chosen.
        /// </summary>
        public string SelectedFolder
        {
            get { return (m_folders.SelectedItem as FolderProperties)?.Source; }
        }
    }
}
