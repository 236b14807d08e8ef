/*
 * Wraps one FunctionViewerControlHelper created for the given view type and forwards work to it.
 * The Add, Remove and Copy commands call the matching helper methods, and Apply calls the helper's
 * Apply. The helper's IsDirtyChanged is raised again with this object as sender, so a parent can
 * subscribe without knowing the helper. Dispose detaches that relay and disposes the helper.
 */
using Qualefen.UI;
using System;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels
{
    public class FunctionViewerControlViewModel : IDisposable
    {
        SimpleCommand m_addCommand;
        SimpleCommand m_removeCommand;
        SimpleCommand m_copyCommand;
        public FunctionViewerControlViewModel(BasicViewType viewType)
        {
            this.FunctionViewerControlHelper = new FunctionViewerControlHelper(viewType);
            // Dispose removes this subscription. The relay is attached only to the helper created
            // here, not to one assigned later through the property setter.
            this.FunctionViewerControlHelper.IsDirtyChanged += FunctionViewerControlHelper_IsDirtyChanged;

            m_addCommand = new SimpleCommand(Add);
            m_removeCommand = new SimpleCommand(Remove);
            m_copyCommand = new SimpleCommand(Copy);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.FunctionViewerControlHelper != null)
                {
                    this.FunctionViewerControlHelper.IsDirtyChanged -= FunctionViewerControlHelper_IsDirtyChanged;

                    this.FunctionViewerControlHelper.Dispose();
                }
            }
        }

        public FunctionViewerControlHelper FunctionViewerControlHelper { get; set; }

        public SimpleCommand AddCommand
        {
            get
            {
                return m_addCommand;
            }
        }

        public SimpleCommand RemoveCommand
        {
            get
            {
                return m_removeCommand;
            }
        }

        public SimpleCommand CopyCommand
        {
            get
            {
                return m_copyCommand;
            }
        }

        public event EventHandler IsDirtyChanged;

        /// <summary>
        /// Passes the helper's event arguments through unchanged; only the sender is replaced.
        /// </summary>
        void FunctionViewerControlHelper_IsDirtyChanged(object sender, EventArgs e)
        {
            IsDirtyChanged?.Invoke(this, e);
        }
        /// <summary>
        /// When the helper is null, Apply does nothing.
        /// </summary>
        public void Apply()
        {
            FunctionViewerControlHelper?.Apply();
        }

        private void Add()
        {
            this.FunctionViewerControlHelper.Add();
        }

        private void Remove()
        {
            this.FunctionViewerControlHelper.Remove();
        }

        private void Copy()
        {
            this.FunctionViewerControlHelper.Copy();
        }
    }
}
