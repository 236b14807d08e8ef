using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    ///     This is a sample implementation of a class that displays video rendered
    ///     using an ITbxMediaChannel2.  The video is rendered asynchronously so that
    ///     the video rendering is independent of the main window graphics.
    /// </summary>
    public class Direct3DVideoRenderer : FrameworkElement, IDisposable, ITbxClipManagerEVRNotifications
    {
        #region constructor / destructor

        /// <summary>
        /// A null channel is accepted. Any channel other than TbxMediaChannel is rejected.
        /// </summary>
        public Direct3DVideoRenderer(MediaChannel mediaChannel)
        {
            if (mediaChannel != null && !(mediaChannel is TbxMediaChannel))
            {
                throw new ArgumentException("Direct3DVideoRenderer only supports TbxMediaChannel", "mediaChannel");
            }

            m_mediaChannel = mediaChannel as TbxMediaChannel;
            AddVisualChild(m_hostVisual);
            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
            // SystemEvents is static, so this handler keeps the control alive until Dispose
            // removes it.
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        }

        /// <summary>
        /// The finalizer only marks the object disposed. Events, the render thread and COM objects
        /// are released only through Dispose().
        /// </summary>
        ~Direct3DVideoRenderer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // New delegate instances remove the handlers because delegates compare equal
                    // by target and method.
                    this.Loaded -= new RoutedEventHandler(OnLoaded);
                    this.SizeChanged -= new SizeChangedEventHandler(OnSizeChanged);
                    SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
                    CleanupMediaChannel();
                    
                    // cleanup managed resources
                    if (m_renderThreadStarted != null)
                    {
                        m_renderThreadStarted.Dispose();
                        m_renderThreadStarted = null;
                    }
                }
                m_disposed = true;
            }
        }

        #endregion

        #region public attributes

        public bool DistanceMode
        {
            get { return (bool)GetValue(DistanceModeProperty); }
            set { SetValue(DistanceModeProperty, value); }
        }
        public static readonly DependencyProperty DistanceModeProperty =
            DependencyProperty.Register("DistanceMode", typeof(bool), typeof(Direct3DVideoRenderer), new FrameworkPropertyMetadata(OnDistanceModeChanged));
       #endregion

        #region visual hosting and renderer management
        
        /// <summary>
        /// The only visual child is the host visual. The render thread's tree is attached to it
        /// through the presentation source.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (m_hostVisual == null || index != 0) throw new ArgumentException("index");
            return m_hostVisual;
        }

        protected override int VisualChildrenCount
        {
            get { return m_hostVisual != null ? 1 : 0; }
        }

        // Clip managers can only exist with a valid data selection, so we wait until
        // the media channel is attached to a data selection and then register for
        // data changed notifications.  If we were to create a clip manager too early
        // we might pick a time at which no video is available, which would force TBX
        // to start an explicit video decode, adding unnecessary load to the system.
        private void ConnectToMediaChannel()
        {
            // Guards against subscribing twice if Loaded fires again.
            if (!m_connectedToMediaChannel && m_mediaChannel != null)
            {
                m_connectedToMediaChannel = true;
                m_mediaChannel.DataChanged +=
                    new EventHandler<DataChangedEventArgs>(m_mediaChannel_DataChanged);
                m_mediaChannel.StateChanged +=
                    new EventHandler<StateChangedEventArgs>(m_mediaChannel_StateChanged);
                m_mediaChannel.Terminating +=
                    new EventHandler(m_mediaChannel_Terminating);

                TbxTask task = m_mediaChannel.DataSelection.Task as TbxTask;
                if (task != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask = task.NativeTask as ITbxTask4;
                        if (HResults.Failed(m_nativeTask.get_PlaybackController(out m_nativeController)))
                        {
                            throw new InvalidOperationException("Task is not providing a playback controller - cannot continue");
                        }
                    }
                    // m_clipManagerInvalid starts true, so this first call builds the clip manager
                    // synchronously on the UI thread.
                    GetClipManager();
                }
            }
        }

        private void CleanupMediaChannel()
        {
            // The render thread is stopped first, so no queued present or resize runs against
            // objects released below.
            StopRenderThread();
            if (m_mediaChannel != null)
            {
                // The clip manager is removed from the controller before the controller itself is
                // released.
                CleanupClipManager();
                if (m_nativeController != null)
                {
                    using (new PreventReentrancy())
                    {
                        if (Marshal.IsComObject(m_nativeController))
                        {
                            Marshal.ReleaseComObject(m_nativeController);
                        } 
                    }
                    m_nativeController = null;
                }
                if (m_connectedToMediaChannel)
                {
                    m_mediaChannel.Terminating -=
                        new EventHandler(m_mediaChannel_Terminating);
                    m_mediaChannel.DataChanged -=
                        new EventHandler<DataChangedEventArgs>(m_mediaChannel_DataChanged);
                    m_mediaChannel.StateChanged -=
                        new EventHandler<StateChangedEventArgs>(m_mediaChannel_StateChanged);
                    m_connectedToMediaChannel = false;
                }
                m_mediaChannel = null;
            }
        }

        private void m_mediaChannel_StateChanged(
            object sender, 
            StateChangedEventArgs e)
        {
            InvalidateClipManager();
        }

        private void m_mediaChannel_DataChanged(
            object sender, 
            DataChangedEventArgs e)
        {
            InvalidateClipManager();
        }

        private void m_mediaChannel_Terminating(object sender, EventArgs e)
        {
            CleanupMediaChannel();
        }
        
        /// <summary>
        /// Coalesces bursts of state, data and mode changes into one rebuild queued on the UI
        /// dispatcher. GetClipManager clears the flag when it finishes.
        /// </summary>
        private void InvalidateClipManager()
        {
            if (!m_clipManagerInvalid)
            {
                m_clipManagerInvalid = true;
                // In this sample we're going to get the clip manager on the main
                // thread and create the render thread only if the we have a clip
                // manager to render.
                // For a simple demo this is probably fine - but in practice you
                // should avoid hanging the main thread while the decoding is
                // starting, even if the wait is not expected to be long.
                // Getting the clip manager on the render thread will cause less
                // interruption to the user experience on the main thread as long
                // as your rendering code knows how to handle the case where the
                // video is briefly not available.
                Dispatcher.BeginInvoke(
                    new Action(GetClipManager));
            }
        }

        private void GetClipManager()
        {
            if (m_clipManagerInvalid)
            {
                CleanupClipManager();
                // Only an open channel yields a clip manager. Otherwise the render thread is
                // stopped below.
                if (m_mediaChannel != null && m_mediaChannel.State == DataState.Open)
                {
                    m_clipManager = m_mediaChannel.Data as TbxClipManager;
                    if (m_clipManager != null)
                    {
                        m_nativeMediaChannel = m_clipManager.NativeMediaChannel;
                        GetNativeClipManager();
                        if (m_nativeClipManager != null)
                        {
                            // Blocks until the render dispatcher exists, so the resize queued next
                            // is not dropped.
                            StartRenderThreadIfRequired();
                            BeginInvokeResizeHostedVisual();
                        }
                    }
                }
                // With no native clip manager, the render thread and its D3D image are torn down.
                if (m_nativeClipManager == null)
                {
                    StopRenderThread();
                }
                m_clipManagerInvalid = false;
            }
        }

        private void CleanupClipManager()
        {
            CleanUpNativeClipManager();
            m_clipManager = null;
        }

        private void OnSizeChanged(Object sender, SizeChangedEventArgs e)
        {
            // Cached because the render thread reads it when it starts and in every queued resize.
            m_size = e.NewSize;
            BeginInvokeResizeHostedVisual();
        }

        private void BeginInvokeResizeHostedVisual()
        {
            if ((m_renderThread != null) && (m_renderDispatcher != null))
            {
                // m_size is read when the delegate runs, not when it is queued, so a backlog of
                // resizes settles on the latest size.
                m_renderDispatcher.InvokeAsync(delegate { ResizeHostedVisual(m_size); });
            }
        }

        /// <summary>
        /// Runs only on the render thread, which owns m_root.
        /// </summary>
        private void ResizeHostedVisual(Size size)
        {
            m_root.Width = size.Width;
            m_root.Height = size.Height;

            lock (m_nativeClipManagerLock)
            {
                if (m_nativeClipManager != null)
                {
                    // Set the render location in pixels
                    Point screenTopLeft = m_root.PointToScreen(new Point(0, 0));
                    using (new PreventReentrancy())
                    {
                        m_nativeClipManager.SetRenderLocation(
                            (int)screenTopLeft.X,
                            (int)screenTopLeft.Y,
                            (int)size.Width,
                            (int)size.Height);
                    }
                }
            }
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            if (m_connectedToMediaChannel)
            {
                // Presents a frame now and again after 500 ms, giving the display time to settle.
                BeginInvokePresentFrame(s_refreshPeriodAfterOrientationChanged);
            }
        }

        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            ConnectToMediaChannel();
        }


        /// <summary>
        /// The DistanceMode value is fixed when the clip manager is created, so changing it
        /// requires a rebuild. This method subscribes to PresentFrame and registers the clip
        /// manager with the playback controller.
        /// </summary>
        private void GetNativeClipManager()
        {
            if (m_nativeMediaChannel != null)
            {
                lock (m_nativeClipManagerLock)
                {
                    CleanUpNativeClipManager();
                    using (new PreventReentrancy())
                    {
                        if (HResults.Succeeded(m_nativeMediaChannel.GetClipManagerEvr(this.DistanceMode, out m_nativeClipManager)))
                        {
                            NotificationHelper.SubscribeToObject(m_nativeClipManager, this, typeof(ITbxClipManagerEVRNotifications), ref m_cookie);
                            m_nativeController.AddClipManager((ITbxClipPlayer)m_nativeClipManager);
                        }
                    }
                }
            }
        }

        private void StartRenderThreadIfRequired()
        {
            if (m_renderThread == null)
            {
                m_renderThread =
                    new Thread(RenderThread);
                // create the renderer on an STA thread to work around MOT-2984
                m_renderThread.SetApartmentState(ApartmentState.STA);
                m_renderThread.Priority = ThreadPriority.AboveNormal;
                m_renderThread.Start();
                // Returns only after the render thread has published m_renderDispatcher. The event
                // resets itself, so the next start waits afresh.
                m_renderThreadStarted.WaitOne();
            }

        }

        private void StopRenderThread()
        {
            if (m_renderThread != null)
            {
                // Shutdown makes Dispatcher.Run return, then RenderThread releases the D3D image
                // before Join returns. Never call this on the render thread, because Join would
                // wait on itself.
                m_renderDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                m_renderThread.Join();
                m_renderDispatcher = null;
                m_renderThread = null;
            }
        }

        private void CleanUpNativeClipManager()
        {
            lock (m_nativeClipManagerLock)
            {
                if (m_nativeClipManager != null)
                {
                    // Notifications are unadvised before the controller drops the object and its
                    // COM reference is released.
                    NotificationHelper.UnsubscribeFromObject(m_nativeClipManager, ref m_cookie);
                    using (new PreventReentrancy())
                    {
                        m_nativeController.RemoveClipManager((ITbxClipPlayer)m_nativeClipManager);
                        if (Marshal.IsComObject(m_nativeClipManager))
                        {
                            Marshal.ReleaseComObject(m_nativeClipManager);
                        }
                    }
                    m_nativeClipManager = null;
                }
            }
        }

        // !!! WARNING WARNING WARNING WARNING WARNING !!!
        //
        // The rendering code must not be called on the same dispatcher
        // as any main thread function which may be triggered by pixel shader
        // execution from target GPU.  In particular, if the main thread
        // hangs to wait for the GPU in any way, ThreadHang reports will be
        // incorrectly generated on the main thread while the main thread
        // is waiting for the driver to release the GPU.
        private void RenderThread()
        {
            // Create the root of the hosted visual tree.
            m_root = new Grid();
            // Created on the render thread, so m_root belongs to that dispatcher and may be
            // touched only through m_renderDispatcher.
            m_root.Background = new SolidColorBrush(Colors.Black);
            
            CreateD3DImage();

            // Create the VisualTarget.  We don't want to use PresentationSource here,
            // because PresentationSource has an affinity on this dispatcher, which
            // causes problems with our updates as we dont own the render pump
            // on this dispatcher (at least not during the video render restart).
            Direct3DVideoPresentationSource ps = new Direct3DVideoPresentationSource(m_hostVisual);
            ps.RootVisual = m_root;
            using (ps)
            {            
                // This first resize runs inline because m_renderDispatcher is not yet published,
                // so a queued resize would be skipped.
                ResizeHostedVisual(m_size);

                m_renderDispatcher = Dispatcher.CurrentDispatcher;
                // Signalled only after m_renderDispatcher is assigned; StartRenderThreadIfRequired
                // relies on this order.
                m_renderThreadStarted.Set();
                Dispatcher.Run();

                // Runs on this thread, which owns the D3DImage, after the dispatcher has shut
                // down.
                CleanUpD3DImage();
            }
        }

        private void CreateD3DImage()
        {
            m_d3dImage = new D3DImage();
            m_root.Children.Clear();
            var img = new System.Windows.Controls.Image();
            img.Source = m_d3dImage;
            m_root.Children.Add(img);
        }

        private void CleanUpD3DImage()
        {
            if (m_root != null) m_root.Children.Clear();
            if (m_d3dImage != null)
            {
                m_d3dImage.Lock();
                m_d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                m_d3dImage.Unlock();
                m_d3dImage = null;
            }
        }

        private void OnPresentFrame()
        {
            lock (m_nativeClipManagerLock)
            {
                if (m_nativeClipManager != null)
                {
                    if (m_d3dImage.IsFrontBufferAvailable)
                    {
                        // Update the D3DImage with the latest surface
                        m_d3dImage.Lock();
                        using (new PreventReentrancy())
                        {
                            IntPtr currentRenderSurface = IntPtr.Zero;
                            // The surface reference obtained here is dropped below once it has
                            // been handed to the image. A zero pointer clears the back buffer and
                            // needs no release.
                            if (HResults.Succeeded(m_nativeClipManager.get_RenderSurface(out currentRenderSurface)))
                            {
                                // Assign the backend surface
                                m_d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, currentRenderSurface);

                                // Update the D3D image with a full rect update
                                if (currentRenderSurface != IntPtr.Zero)
                                {
                                    // The whole image is marked dirty each frame.
                                    m_d3dImage.AddDirtyRect(new Int32Rect(0, 0, m_d3dImage.PixelWidth, m_d3dImage.PixelHeight));
                                    Marshal.Release(currentRenderSurface);
                                }
                            }
                        }
                        m_d3dImage.Unlock();
                    }
                    else
                    {
                        // If we enter here, then DX has reported that we've lost the D3D device - probably
                        // due to a display mode switch.  The surface behind the D3DImage is now an invalid
                        // D3D object, so the D3DImage needs to be recreated at this point.
                        CleanUpD3DImage();
                        // The next PresentFrame gives the new image its back buffer.
                        CreateD3DImage();
                    }
                }
            }
        }

        /// <summary>
        /// Mode is passed to GetClipManagerEvr at creation, so a change forces a rebuild.
        /// </summary>
        private static void OnDistanceModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as Direct3DVideoRenderer).InvalidateClipManager();
        }

        #endregion

        #region ITbxClipManagerEVRNotifications Members

        /// <summary>
        /// Only queues work for the render thread. The caller reference is released on every path,
        /// and S_OK is always returned.
        /// </summary>
        uint ITbxClipManagerEVRNotifications.PresentFrame(ITbxClipManagerEvr caller)
        {
            try
            {
                // Frames from a clip manager that has since been replaced are ignored.
                if (caller == m_nativeClipManager)
                {
                    BeginInvokePresentFrame();
                }
            }
            finally
            {
                if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
            }
            return HResults.S_OK;
        }

        /// <summary>
        /// retryPeriod is in milliseconds. A value above zero schedules exactly one further present
        /// after that delay; for example, 500 presents now and again about 500 ms later.
        /// </summary>
        private void BeginInvokePresentFrame(int retryPeriod = 0)
        {
            // While no render thread is running, the request is dropped.
            if (m_renderDispatcher != null)
            {
                m_renderDispatcher.InvokeAsync(delegate
                {
                    OnPresentFrame();
                    if (retryPeriod > 0)
                    {
                        System.Threading.Tasks.Task.Run(delegate
                        {
                            Thread.Sleep(retryPeriod);
                            BeginInvokePresentFrame();
                        });
                    }
                });
            }
        }

        #endregion

        #region Private Members

        // HostVisual members.
        private Thread m_renderThread;
        private Dispatcher m_renderDispatcher;
        private HostVisual m_hostVisual = new HostVisual();
        private System.Windows.Controls.Grid m_root;
        private System.Windows.Interop.D3DImage m_d3dImage;

        private TbxMediaChannel m_mediaChannel;
        private bool m_disposed;

        private TbxClipManager m_clipManager;
        private ITbxTask4 m_nativeTask;
        private ITbxMediaChannel2 m_nativeMediaChannel;
        private ITbxClipManagerEvr m_nativeClipManager;
        private ITbxPlaybackController m_nativeController;
        private bool m_connectedToMediaChannel;
        private int m_cookie;
        private const int s_refreshPeriodAfterOrientationChanged = 500;
        /// <summary>
        /// Starts true so the first GetClipManager call does its work.
        /// </summary>
        private bool m_clipManagerInvalid = true;
        /// <summary>
        /// Guards m_nativeClipManager, which is used by both the UI thread and the render thread.
        /// </summary>
        private object m_nativeClipManagerLock = new object();
        private AutoResetEvent m_renderThreadStarted = new AutoResetEvent(false);
        private Size m_size;

        #endregion
    }
}
