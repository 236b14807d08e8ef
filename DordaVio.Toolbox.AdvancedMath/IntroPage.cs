using System.Drawing;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// The first page of a wizard: a welcome line over a text saying what the wizard does.
    /// </summary>
    internal class IntroPage : UserControl
    {
        private readonly Label m_welcome = new Label { Font = new Font(SystemFonts.DefaultFont.FontFamily, 12f, FontStyle.Bold), Location = new Point(27, 20), Size = new Size(441, 40) };
        private readonly Label m_help = new Label { Location = new Point(27, 70), Size = new Size(441, 160) };

        public IntroPage()
        {
            Controls.Add(m_welcome);
            Controls.Add(m_help);
            Size = new Size(501, 258);
        }

        public string WelcomeText
        {
            get { return m_welcome.Text; }
            set { m_welcome.Text = value; }
        }

        public string HelpText
        {
            get { return m_help.Text; }
            set { m_help.Text = value; }
        }
    }
}
