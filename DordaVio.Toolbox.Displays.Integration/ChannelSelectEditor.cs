using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace DordaVio.Toolbox.Displays.Integration
{
    /// <summary>
    /// Modal editor for DisplayedChannels, the twin of <see cref="EventSelectEditor"/>: it opens the
    /// channel selection form and hands back the display's list once the form closes.
    /// </summary>
    internal sealed class ChannelSelectEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var display = (TbxControlHost)context.Instance;
            var selection = display.DisplayedChannels;

            var form = new ChannelSelectEditorForm(display);
            form.ShowDialog();
            form.Dispose();

            // Only a replaced list marks the display dirty.
            if (selection != display.DisplayedChannels)
            {
                display.MakeDirty();
            }

            return display.DisplayedChannels;
        }
    }
}
