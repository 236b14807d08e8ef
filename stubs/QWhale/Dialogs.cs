// Stand-in for the QWhale editor's settings dialog (not served): a tree of setting pages and a
// property grid over the settings that DordaVio.Forms.CsControl loads from and applies to the editor.
using System.Windows.Forms;

namespace QWhale.Editor.Dialogs
{
    public class SyntaxSettings
    {
        public bool AllowOutlining { get; set; }

        public void LoadFromEdit(SyntaxEdit edit)
        {
            AllowOutlining = edit.Outlining.AllowOutlining;
        }

        public void ApplyToEdit(SyntaxEdit edit)
        {
            edit.Outlining.AllowOutlining = AllowOutlining;
        }
    }

    public class DlgSyntaxSettings : Form
    {
        public TreeView tvProperties;
        private readonly PropertyGrid m_grid;
        private readonly SyntaxSettings m_settings = new SyntaxSettings();

        public DlgSyntaxSettings()
        {
            Text = "Options";
            tvProperties = new TreeView { Dock = DockStyle.Left, Width = 160 };
            tvProperties.Nodes.Add(new TreeNode("Text Editor", new[] { new TreeNode("General"), new TreeNode("Gutter"), new TreeNode("Outlining"), new TreeNode("Fonts and Colors") }));
            m_grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = m_settings };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(m_grid);
            Controls.Add(tvProperties);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public SyntaxSettings SyntaxSettings
        {
            get { return m_settings; }
        }
    }
}
