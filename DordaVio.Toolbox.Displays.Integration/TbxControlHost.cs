/*
 * Hosts a native ActiveX display control in Windows Forms and binds it to a task source. The
 * control is created in CreateHandle: AttachInterfaces stores the native interface, then Connect
 * pushes the source's ADM and task into it, Subscribe registers for its notifications and DoVerb
 * shows it. Events from the source re-run the same binding. The native control reports changes
 * back through the notification methods, which drop cached channel and event lists, and through an
 * OLE advise sink that raises PropertyChanged. DetachSink and Dispose undo the subscriptions and
 * release the cached wrappers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ComIDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;
using FORMATETC = System.Runtime.InteropServices.ComTypes.FORMATETC;
using DVASPECT = System.Runtime.InteropServices.ComTypes.DVASPECT;
using ADVF = System.Runtime.InteropServices.ComTypes.ADVF;
using TYMED = System.Runtime.InteropServices.ComTypes.TYMED;
using NativeADM = DordaVio.Toolbox.Integration.Native.ITbxADM;

using ADM = DordaVio.DataAnalysis.ADM;
using IADM = DordaVio.DataAnalysis.ADM;
using Task = DordaVio.DataAnalysis.Task;

namespace DordaVio.Toolbox.Displays.Integration
{
    ///<summary>
    ///Provides a managed implementation for hosting a TbxControl.
    ///</summary>
    [DesignTimeVisible(false)]
    public abstract class TbxControlHost :
        System.Windows.Forms.AxHost,
        Toolbox.Integration.Native.ITbxControlNotifications2, 
        System.Runtime.InteropServices.ComTypes.IAdviseSink,
        INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for PropertyChanged, updated with compare-and-swap loops rather than a
        /// lock.
        /// </summary>
        PropertyChangedEventHandler m_propertyChanged;
        /// <summary>
        /// Last value given to the ADM setter, kept even when the native control was given null.
        /// </summary>
        IADM m_adm;
        Toolbox.Integration.Native.ITbxControl2 m_baseOcx = null;
        /// <summary>
        /// m_nCookie is the connection token from NotificationHelper, m_advise the token returned
        /// by DAdvise, and m_connectionCount counts Subscribe calls so the native subscription is
        /// made on the first call and removed only when the count returns to zero.
        /// </summary>
        int m_nCookie = 0, m_advise = 0, m_connectionCount = 0;
        ITaskSource m_source;
        /// <summary>
        /// Set only after base.CreateHandle succeeds; the ADM and Task setters do nothing useful on
        /// the native side until then.
        /// </summary>
        bool m_initialised = false;
        EventHandler m_admChangedHandler;
        /// <summary>
        /// Lazily built wrappers over the native name lists; each is disposed and cleared when the
        /// control reports that list changed.
        /// </summary>
        TbxChannelDataNames m_displayedChannels;
        TbxChannelDataNames m_activeChannels;
        TbxEventDataNames m_displayedEvents;
        /// <summary>
        /// True while CreateHandle runs, so data-change notifications raised during creation do not
        /// reach PropertyChanged listeners.
        /// </summary>
        bool m_suppressPropertyChanges = false;
        bool m_suppressedOleSiteFinalize = false;

        ///<summary>
        ///Initialises a new instance of TbxControlHost.
        ///</summary>
        ///<param name="strControlGUID">GUID of TbxControl (e.g. TbxEnvelopeDisplay)</param>
        public TbxControlHost(string strControlGUID)
            : base(strControlGUID)
        {
            // One cached delegate instance is used for both adding and removing the SourceChanged
            // handler.
            m_admChangedHandler = new EventHandler(OnAdmChanged);
        }

        #region Windows Forms AxHost and COM specific methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The flag makes this block run at most once even if Dispose is called again.
                if (!m_suppressedOleSiteFinalize)
                {
                    m_suppressedOleSiteFinalize = true;
                    // AxHost keeps its OLE site in a private field, reached here by reflection so
                    // its finalizer can be suppressed; if the field or its value cannot be read,
                    // the reflection exceptions below are swallowed and disposal carries on.
                    System.Reflection.FieldInfo oleSite = typeof(
                        AxHost
                        ).GetField("oleSite", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    if (oleSite != null)
                    {
                        try
                        {
                            object o = oleSite.GetValue(this);
                            if (o != null)
                            {
                                GC.SuppressFinalize(o);
                            }
                        }
                        catch (ArgumentException)
                        {
                        }
                        catch (System.NotSupportedException)
                        {
                        }
                        catch (System.FieldAccessException)
                        {
                        }
                    }
                }

                if (m_baseOcx != null)
                {
                    m_baseOcx = null;
                }

                if (m_source != null)
                {
                    m_source.SourceChanged -= m_admChangedHandler;
                    // Removing with a new delegate works because delegates compare equal when they
                    // have the same target and method.
                    m_source.TaskChanged -= new EventHandler(m_source_TaskChanged);
                }

                // Each wrapper is disposed once and set to null so a later call finds nothing to
                // release.
                if (m_displayedChannels != null)
                {
                    m_displayedChannels.Dispose();
                    m_displayedChannels = null;
                }

                if (m_displayedEvents != null)
                {
                    m_displayedEvents.Dispose();
                    m_displayedEvents = null;
                }
            }
            base.Dispose(disposing);
        }


        protected override void CreateSink()
        {
            // Registers this object as an OLE advise sink on the native control so its data
            // changes arrive in OnDataChange.
            ComIDataObject dataObject = NativeControl as ComIDataObject;

            if (dataObject != null)
            {
                FORMATETC format = new FORMATETC();
                // Format 1 is the standard CF_TEXT clipboard format, lindex -1 asks for all
                // content, and TYMED_NULL with ADVF_NODATA asks for change notices without any
                // data being transferred.
                format.cfFormat = 1;
                format.ptd = IntPtr.Zero;
                format.dwAspect = DVASPECT.DVASPECT_CONTENT;
                format.lindex = -1;
                format.tymed = TYMED.TYMED_NULL;

                dataObject.DAdvise(ref format, ADVF.ADVF_NODATA, this, out m_advise);
            }

            base.CreateSink();
        }


        protected override void DetachSink()
        {
            // Balances the Subscribe made in CreateHandle before the advise connection is removed.
            Unsubscribe();

            var dataObject = NativeControl as ComIDataObject;

            if (dataObject != null)
            {
                dataObject.DUnadvise(m_advise);
            }

            base.DetachSink();
        }

        #endregion

        private void OnAdmChanged(object sender, EventArgs e)
        {
            ConnectToSource();
        }

        protected override Size DefaultSize
        {
            get
            {
                return new Size(512, 256);
            }
        }

        public ITaskSource Source
        {
            get
            {
                return m_source;
            }
            set
            {
                // Handlers are taken off the old source before the swap so a replaced source no
                // longer drives this control.
                if (m_source != null)
                {
                    m_source.SourceChanged -= m_admChangedHandler;
                    m_source.TaskChanged -= new EventHandler(m_source_TaskChanged);
                }

                m_source = value;

                if (m_source != null)
                {
                    // Binding runs before the handlers are attached, and only has an effect once
                    // the native control exists.
                    ConnectToSource();

                    m_source.SourceChanged += m_admChangedHandler;
                    m_source.TaskChanged += m_source_TaskChanged;
                }
            }
        }

        void m_source_TaskChanged(object sender, EventArgs e)
        {
            // Re-pushes the source's current task into the native control; this can throw
            // ArgumentOutOfRangeException via the Task setter.
            Task = m_source.Task;
        }

        /// <summary>
        /// Derived classes using this framework should implement their own
        /// Connect method that largely depends on Source and which overload of the
        /// Connect method they wish to use.
        /// This method connects the TbxControlHost to the Source.
        /// </summary>
        protected virtual void Connect()
        {
            // Reassigning the property re-runs its setter: the handlers are removed and re-added,
            // so they are not doubled, and ConnectToSource pushes the current ADM and task.
            Source = Source;
        }

        private void ConnectToSource()
        {
            // Nothing is pushed until both the native control and a source are present; the ADM is
            // set before the task because the Task setter looks the task up in the source's task
            // list.
            if (m_baseOcx != null && m_source != null)
            {
                ADM = m_source.Source;

                Task = m_source.Task;
            }
        }

        protected override void CreateHandle()
        {
            // Property-change notifications stay suppressed until the end of this method, on both
            // the success and failure paths.
            m_suppressPropertyChanges = true;

            // Preserve size & offset of the Windows Forms host control
            var size = Size;
            var location = Location;

            // Call base so it creates the m_oleSite object for us
            try
            {
                base.CreateHandle();
                m_initialised = true;
            }
            catch (COMException ex)
            {
                // If the COM control cannot be created, a label with the control's name and the
                // error text takes this control's size and location in the parent, and this host
                // removes itself from the parent.
                var errorLabel = new Label();
                errorLabel.Parent = this;
                errorLabel.Text = string.Format("{0} unavailable.\r\n{1}", Name, ex.Message);
                errorLabel.Size = size;
                errorLabel.Location = location;
                Parent.Controls.Add(errorLabel);

                Parent.Controls.Remove(this);
            }

            // Only the size is written back after creation; the saved location is used only for
            // the error label.
            if (m_initialised)
            {
                // Restore bounds
                Size = size;

                Connect();

                // Setup event listeners
                Subscribe();
                // -1 is the standard OLE verb for showing the object.
                DoVerb(-1);
            }

            m_suppressPropertyChanges = false;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        IADM ADM
        {
            get
            {
                return m_adm;
            }

            set
            {
                // The native pointer is handed over only after successful creation and only when
                // the value is a TbxADM wrapper; any other value, including null, clears the
                // native control's ADM.
                if (m_baseOcx != null)
                {
                    Toolbox.Integration.TbxADM tbxADM = value as Toolbox.Integration.TbxADM;
                    if (m_initialised && tbxADM != null)
                    {
                        NativeADM adm = (NativeADM)tbxADM.NativeADM;
                        m_baseOcx.put_ADM(adm);
                    }
                    else
                    {
                        m_baseOcx.put_ADM(null);
                    }
                }

                m_adm = value;
            }
        }

        [Browsable(false)]
        Task Task
        {
            get
            {
                // Each successful read returns a new TbxTask wrapper; a failed native call yields
                // null instead of an exception.
                if (m_baseOcx == null)
                {
                    throw new InvalidActiveXStateException("Task", ActiveXInvokeKind.PropertyGet);
                }

                Toolbox.Integration.Native.ITbxTask task = null;
                if (Toolbox.Integration.Native.HResults.Succeeded(m_baseOcx.get_Task(out task)))
                {
                    return new Toolbox.Integration.TbxTask(task);
                }
                return null;
            }
            set
            {
                // Setting is skipped silently before initialisation, for a null value, or without
                // a source and ADM.
                if (m_initialised && value != null && Source != null && Source.Source != null)
                {
                    bool fFound = false;
                    // Tasks are matched by ==, and the native control takes a 1-based index: the
                    // task at list position 0 is sent as index 1.
                    for (int n = 0, c = Source.Source.Tasks.Count; n < c; n++)
                    {
                        if (Source.Source.Tasks[n] == value)
                        {
                            // Task indices seem to be 1 based:
                            if (!Toolbox.Integration.Native.HResults.Succeeded(m_baseOcx.put_TaskIndex(n + 1)))
                            {
                                // A failed put_TaskIndex leaves fFound false, so a rejected index
                                // ends in the same ArgumentOutOfRangeException as a task missing
                                // from the list.
                                break;
                            }
                            fFound = true;
                            break;
                        }
                    }
                    
                    if (!fFound)
                    {
                        throw new ArgumentOutOfRangeException("value");
                    }
                }
            }
        }

        [Browsable(false)]
        public virtual IList<DordaVio.DataAnalysis.QuantifiedName> DisplayedChannels
        {
            get
            {
                // The wrapper is built on first read and cached until DisplayedChannelsChanged
                // clears it; if the native call fails the getter returns null and tries again on
                // the next read.
                if (m_displayedChannels == null)
                {
                    if (m_baseOcx == null)
                    {
                        throw new InvalidActiveXStateException("DisplayedChannels", ActiveXInvokeKind.PropertyGet);
                    }

                    Toolbox.Integration.Native.ITbxDataNames channels = null;
                    if (Toolbox.Integration.Native.HResults.Succeeded(m_baseOcx.get_DisplayedChannels(out channels)))
                    {
                        m_displayedChannels = new TbxChannelDataNames(channels);
                    }
                }

                return m_displayedChannels;
            }
        }

        [Browsable(false)]
        public virtual IList<DordaVio.DataAnalysis.QuantifiedName> ActiveChannels
        {
            get
            {
                // Cached like DisplayedChannels and cleared by ActiveChannelsChanged.
                if (m_activeChannels == null)
                {
                    if (m_baseOcx == null)
                    {
                        throw new InvalidActiveXStateException("ActiveChannels", ActiveXInvokeKind.PropertyGet);
                    }

                    Toolbox.Integration.Native.ITbxDataNames channels = null;
                    if (Toolbox.Integration.Native.HResults.Succeeded(m_baseOcx.get_ActiveChannels(out channels)))
                    {
                        m_activeChannels = new TbxChannelDataNames(channels);
                    }
                }

                return m_activeChannels;
            }
        }

        [Browsable(false)]
        public virtual IList<string> DisplayedEvents
        {
            get
            {
                // Cached like DisplayedChannels and cleared by DisplayedEventsChanged.
                if (m_displayedEvents == null)
                {
                    if (m_baseOcx == null)
                    {
                        throw new InvalidActiveXStateException("DisplayedEvents", ActiveXInvokeKind.PropertyGet);
                    }

                    Toolbox.Integration.Native.ITbxDataNames events = null;
                    if (Toolbox.Integration.Native.HResults.Succeeded(m_baseOcx.get_DisplayedEvents(out events)))
                    {
                        m_displayedEvents = new TbxEventDataNames(events);
                    }
                }

                return m_displayedEvents;
            }
        }

        protected override void AttachInterfaces()
        {
            try
            {
                // If the control does not implement ITbxControl2 the cast fails, m_baseOcx stays
                // null, base.AttachInterfaces is skipped, and the guarded getters throw
                // InvalidActiveXStateException.
                m_baseOcx = (Toolbox.Integration.Native.ITbxControl2)GetOcx();
                base.AttachInterfaces();
            }
            catch (InvalidCastException)
            {
            }
        }

        protected void Subscribe()
        {
            // Only the first of several Subscribe calls registers with the native control; later
            // calls only raise the count.
            if (m_connectionCount == 0)
            {
                Toolbox.Integration.NotificationHelper.SubscribeToObject(m_baseOcx, this, typeof(Toolbox.Integration.Native.ITbxControlNotifications2), ref m_nCookie);
            }

            m_connectionCount++;
        }

        protected void Unsubscribe()
        {
            // The count drops before the check, so the native subscription is removed only by the
            // call that balances the first Subscribe.
            m_connectionCount--;
            if (m_connectionCount == 0)
            {
                Toolbox.Integration.NotificationHelper.UnsubscribeFromObject(m_baseOcx, ref m_nCookie);
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Returns false without calling the base method, so neither this host nor its parents
            // handle the key as a dialog key.
            return false;
        }

        internal Toolbox.Integration.Native.ITbxControl2 NativeControl
        {
            get
            {
                return (m_baseOcx);
            }
        }

        #region Native.ITbxControlNotifications2
        uint Toolbox.Integration.Native.ITbxControlNotifications2.TaskChanged(Toolbox.Integration.Native.ITbxControl caller, Toolbox.Integration.Native.ITbxTask task)
        {
            // The runtime callable wrappers for the arguments are released at once so the native
            // objects are not held until garbage collection; the return value 0 is S_OK.
            if (Marshal.IsComObject(caller))
            {
                Marshal.ReleaseComObject(caller);
            }

            if (Marshal.IsComObject(task))
            {
                Marshal.ReleaseComObject(task);
            }

            return (0);
        }

        uint Toolbox.Integration.Native.ITbxControlNotifications2.ADMChanged(Toolbox.Integration.Native.ITbxControl caller, Toolbox.Integration.Native.ITbxADM adm)
        {
            if (Marshal.IsComObject(caller))
            {
                Marshal.ReleaseComObject(caller);
            }

            if (Marshal.IsComObject(adm))
            {
                Marshal.ReleaseComObject(adm);
            }

            return (0);
        }

        uint Toolbox.Integration.Native.ITbxControlNotifications2.DisplayedChannelsChanged(Toolbox.Integration.Native.ITbxControl caller)
        {
            if (Marshal.IsComObject(caller))
            {
                Marshal.ReleaseComObject(caller);
            }

            // Dropping the cache makes the next DisplayedChannels read fetch a fresh list from the
            // native control.
            if (m_displayedChannels != null)
            {
                m_displayedChannels.Dispose();
                m_displayedChannels = null;
            }

            return (0);
        }

        uint Toolbox.Integration.Native.ITbxControlNotifications2.ActiveChannelsChanged(Toolbox.Integration.Native.ITbxControl caller)
        {
            if (Marshal.IsComObject(caller))
            {
                Marshal.ReleaseComObject(caller);
            }

            // Dropping the cache makes the next ActiveChannels read fetch a fresh list.
            if (m_activeChannels != null)
            {
                m_activeChannels.Dispose();
                m_activeChannels = null;
            }

            return (0);
        }

        uint Toolbox.Integration.Native.ITbxControlNotifications2.DisplayedEventsChanged(Toolbox.Integration.Native.ITbxControl2 caller)
        {
            if (Marshal.IsComObject(caller))
            {
                Marshal.ReleaseComObject(caller);
            }

            // Dropping the cache makes the next DisplayedEvents read fetch a fresh list.
            if (m_displayedEvents != null)
            {
                m_displayedEvents.Dispose();
                m_displayedEvents = null;
            }

            return (0);
        }

        #endregion

        #region IAdviseSink

        void System.Runtime.InteropServices.ComTypes.IAdviseSink.OnClose()
        {
        }

        void System.Runtime.InteropServices.ComTypes.IAdviseSink.OnDataChange(ref FORMATETC format, ref System.Runtime.InteropServices.ComTypes.STGMEDIUM stgmedium)
        {
            // Raised for any advised change, with the control's ToString() text as the property
            // name rather than a specific member.
            if (!m_suppressPropertyChanges && m_propertyChanged != null)
            {
                m_propertyChanged(this, new PropertyChangedEventArgs(ToString()));
            }
        }

        void System.Runtime.InteropServices.ComTypes.IAdviseSink.OnRename(System.Runtime.InteropServices.ComTypes.IMoniker moniker)
        {
        }

        void System.Runtime.InteropServices.ComTypes.IAdviseSink.OnSave()
        {
        }

        void System.Runtime.InteropServices.ComTypes.IAdviseSink.OnViewChange(int aspect, int index)
        {
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free add: the combined delegate is stored only if the field still holds the
                // value read; if another thread changed it in between, the loop retries with the
                // newer value.
                var handler = m_propertyChanged;
                PropertyChangedEventHandler assumedHandler;
                do
                {
                    assumedHandler = handler;
                    var newHandler = (PropertyChangedEventHandler)Delegate.Combine(assumedHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref m_propertyChanged, newHandler, assumedHandler);
                } while (handler != assumedHandler);
            }
            remove
            {
                // Same compare-and-swap loop as add, removing the handler from whatever list is
                // current.
                var handler = m_propertyChanged;
                PropertyChangedEventHandler assumedHandler;
                do
                {
                    assumedHandler = handler;
                    var newHandler = (PropertyChangedEventHandler)Delegate.Remove(assumedHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref m_propertyChanged, newHandler, assumedHandler);
                } while (handler != assumedHandler);
            }
        }

        #endregion
    }
}
