/*
 * Property-grid editor that opens EventSelectEditorForm modally on the host control and then
 * returns the host's DisplayedEvents. It marks the host dirty when the list changes.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;

namespace DordaVio.Toolbox.Displays.Integration
{
    internal sealed class EventSelectEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var display = (TbxControlHost)context.Instance;
            var selection = display.DisplayedEvents;

            var form = new EventSelectEditorForm(display);
            form.ShowDialog();
            form.Dispose();

            // This compares list references, so the host is marked dirty only when DisplayedEvents
            // now returns a different list instance.
            if (selection != display.DisplayedEvents)
            {
                display.MakeDirty();
            }

            return display.DisplayedEvents;
        }
    }
}
