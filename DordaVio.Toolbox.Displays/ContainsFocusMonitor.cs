/*
 * Watches a Windows Forms control and all its descendants, raising LostFocus only once focus has
 * left the whole tree. Subscribe hooks LostFocus, ControlAdded and ControlRemoved on each control
 * in the tree, so children added later are tracked too. A lost-focus event queues one deferred
 * check on the current dispatcher, and that check asks the root whether it still holds focus.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace DordaVio.Toolbox.Displays
{
    internal class ContainsFocusMonitor
    {
        /// <summary>
        /// Uses IContainsFocus.ContainsFocusEx when the root implements it, else
        /// Control.ContainsFocus; false when no control is subscribed.
        /// </summary>
        public bool ContainsFocus
        {
            get
            {
                bool focus = false;
                if (m_control != null)
                {
                    IContainsFocus control = m_control as IContainsFocus;
                    if (control != null)
                    {
                        focus = control.ContainsFocusEx;
                    }
                    else
                    {
                        focus = m_control.ContainsFocus;
                    }
                }
                return focus;
            }
        }

        public event EventHandler LostFocus;

        private Control m_control;
        /// <summary>
        /// Set while a deferred check is queued, so a burst of LostFocus events from several
        /// children schedules only one check.
        /// </summary>
        private Boolean m_checkFocusPending;

        public void Subscribe(Control control)
        {
            // Unsubscribe first so a second call leaves no handlers on the previous tree.
            Unsubscribe();
            m_control = control;
            SubscribeControl(m_control);
        }

        public void Unsubscribe()
        {
            if (m_control != null)
            {
                UnsubscribeControl(m_control);
                m_control = null;
            }
        }

        private void SubscribeControl(Control control)
        {
            control.LostFocus += new EventHandler(control_LostFocus);
            control.ControlAdded += new ControlEventHandler(control_ControlAdded);
            control.ControlRemoved += new ControlEventHandler(control_ControlRemoved);
            foreach (Control child in control.Controls)
            {
                SubscribeControl(child);
            }
        }

        private void UnsubscribeControl(Control control)
        {
            // Removing a new delegate instance works because delegates with the same target and
            // method compare equal.
            control.LostFocus -= new EventHandler(control_LostFocus);
            control.ControlAdded -= new ControlEventHandler(control_ControlAdded);
            control.ControlRemoved -= new ControlEventHandler(control_ControlRemoved);
            foreach (Control child in control.Controls)
            {
                UnsubscribeControl(child);
            }
        }

        private void control_ControlAdded(object sender, ControlEventArgs e)
        {
            SubscribeControl(e.Control);
        }

        private void control_ControlRemoved(object sender, ControlEventArgs e)
        {
            UnsubscribeControl(e.Control);
        }

        /// <summary>
        /// Deferred so focus can settle first; a move to another control inside the tree then
        /// raises nothing.
        /// </summary>
        private void control_LostFocus(object sender, EventArgs e)
        {
            if (!m_checkFocusPending)
            {
                m_checkFocusPending = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(CheckContainsFocus));
            }
        }

        private void CheckContainsFocus()
        {
            m_checkFocusPending = false;
            // m_control may have been cleared by Unsubscribe while the check was queued.
            if (m_control != null && !ContainsFocus)
            {
                LostFocus?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
