/*
 * Keeps a set of alarm definitions, passes them to an alarm engine, and shows a pop-up window on
 * its own STA thread while any alarm is triggered. A new tool starts with two default qualifiers,
 * and a saved tool restores its definitions from a versioned byte array that GetObjectData writes.
 * The engine and the menu commands are built only once the ADM reports real-time data as licensed,
 * and they are torn down if that licence is lost. The editor works on a clone, and OnApply swaps
 * in a fresh clone and pushes it to the engine. Appearance values are stored on the calling thread
 * and passed to the pop-up window through that window's dispatcher.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Tools;

namespace DordaVio.Toolbox.PopUpAlarms;

[System.Serializable]
[Tool("Pop-Up Alarms")]
public sealed class PopUpAlarmsTool : Tool, IToolRequiringParentWindowHandle, IToolAppearance, System.Runtime.Serialization.ISerializable
{
    /// <summary>
    /// Deserialization constructor. It rejects any version above s_currentVersion, so a stream
    /// marked 2 throws, and reads anything at or below it as the current layout. The parameterless
    /// constructor is not run, so the two default qualifiers are not added and the definitions come
    /// only from the stored bytes.
    /// </summary>
    public PopUpAlarmsTool(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        var version = info.GetInt32("Version");

        if (version > s_currentVersion)
        {
            throw new System.Runtime.Serialization.SerializationException("This was saved by a more recent version of Pop-Up Alarms and cannot be understood");
        }

        var serializedDefinitions = (byte[])info.GetValue("Definitions", typeof(byte[]));
        using (var memoryStream = new System.IO.MemoryStream(serializedDefinitions))
        {
            using var reader = new System.IO.BinaryReader(memoryStream);
            memoryStream.Position = 0;
            m_definitions.Deserialize(reader);
        }
    }

    /// <summary>
    /// Writes the version and then the whole definition set as one byte array under "Definitions",
    /// the same layout the deserialization constructor reads back.
    /// </summary>
    public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        info.AddValue("Version", s_currentVersion);
        using var memoryStream = new System.IO.MemoryStream();
        using var writer = new System.IO.BinaryWriter(memoryStream);
        m_definitions.Serialize(writer);
        // Flushing before ToArray makes sure any bytes the writer still holds are in the stream
        // when it is copied.
        writer.Flush();
        var serializedDefinitions = memoryStream.ToArray();
        info.AddValue("Definitions", serializedDefinitions);
    }

    /// <summary>
    /// Seeds a new tool with two qualifiers tied to bit-field entries of the "Car" and "Engine"
    /// channels; they are saved with the definitions like user-made ones.
    /// </summary>
    public PopUpAlarmsTool()
    {
        m_definitions.AddQualifier("Car Moving", sourceChannel: "Car", bitField: "Car", bitFieldEntry: "Moving");
        m_definitions.AddQualifier("Engine On", sourceChannel: "Engine", bitField: "Engine", bitFieldEntry: "On");
    }

    /// <summary>
    /// On explicit disposal it drops the licence subscription, disposes the engine and closes any
    /// pop-up before the base releases its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            CleanUpADM();
            CloseEngine();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Runs once per licensed period; both callers set m_isInitialized afterward. It puts Edit in
    /// one command group and Export and Import in a second.
    /// </summary>
    private void Initialize()
    {
        m_engine = new Engine.AlarmEngine();
        m_engine.AnyTriggeredChanged += m_engine_AnyTriggeredChanged;
        m_engine.UpdateDefinitions(m_definitions);

        m_basicFunctions = new CommandGroup();
        var editCommand = new Command("&Edit...", OpenEditor);
        editCommand.Icon = new System.Drawing.Icon(GetType(), "PopUpAlarms.ico");
        m_basicFunctions.AddCommand(editCommand.Proxy);
        AddCommandGroup(m_basicFunctions.Proxy);

        m_wizardFunctions = new CommandGroup();
        m_exportCommand = new Command("E&xport...", ExportDefinitions);
        m_wizardFunctions.AddCommand(m_exportCommand.Proxy);
        var importCommand = new Command("&Import...", ImportDefinitions);
        m_wizardFunctions.AddCommand(importCommand.Proxy);
        AddCommandGroup(m_wizardFunctions.Proxy);
        // m_exportCommand must exist before this call, which dereferences it with !; OnApply and
        // ImportDefinitions rely on the same.
        UpdateCanExport();
    }

    /// <summary>
    /// Native handle of the host window; when non-zero, it becomes the owner of every dialog and of
    /// the pop-up window.
    /// </summary>
    public nint ParentWindowHandle { get; set; }

    /// <summary>
    /// The setter stores the value and, only while a pop-up thread exists, queues the brush change
    /// on that thread, because WPF resources may only change on the thread that owns the window.
    /// FromRgb drops alpha, so the brush is always opaque. With no pop-up open,
    /// ShowTriggeredAlarmsWindow picks up the stored value later.
    /// </summary>
    public System.Drawing.Color BackgroundColor
    {
        get => m_backgroundColor;
        set
        {
            if (value != m_backgroundColor)
            {
                m_backgroundColor = value;
                m_uiDispatcher?.InvokeAsync(() =>
                {
                    // The queued action runs later, when the window may already have been cleared,
                    // hence the check on that thread.
                    if (m_triggeredAlarmsWindow is not null)
                    {
                        m_triggeredAlarmsWindow.Resources["BackgroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(value.R, value.G, value.B));
                    }
                });
            }
        }
    }

    public System.Drawing.Color ForegroundColor
    {
        get => m_foregroundColor;
        set
        {
            if (value != m_foregroundColor)
            {
                m_foregroundColor = value;
                m_uiDispatcher?.InvokeAsync(() =>
                {
                    if (m_triggeredAlarmsWindow is not null)
                    {
                        m_triggeredAlarmsWindow.Resources["ForegroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(value.R, value.G, value.B));
                    }
                });
            }
        }
    }

    /// <summary>
    /// Same pattern as BackgroundColor, but the brush is drawn at s_gridOpacity, so DarkGray shows
    /// at 60 percent.
    /// </summary>
    public System.Drawing.Color GridColor
    {
        get => m_gridColor;
        set
        {
            if (value != m_gridColor)
            {
                m_gridColor = value;
                m_uiDispatcher?.InvokeAsync(() =>
                {
                    if (m_triggeredAlarmsWindow is not null)
                    {
                        m_triggeredAlarmsWindow.Resources["GridBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(value.R, value.G, value.B)) { Opacity = s_gridOpacity };
                    }
                });
            }
        }
    }

    /// <summary>
    /// A null font falls back to the system message font family and size. A set font's size goes
    /// through PointsToPixels, so 12 becomes 12 × 96/72 = 16.
    /// </summary>
    public System.Drawing.Font? Font
    {
        get => m_font;
        set
        {
            if (value != m_font)
            {
                m_font = value;
                m_uiDispatcher?.InvokeAsync(() =>
                {
                    if (m_triggeredAlarmsWindow is not null)
                    {
                        m_triggeredAlarmsWindow.FontFamily = value is not null
                            ? new System.Windows.Media.FontFamily(value.FontFamily.Name)
                            : System.Windows.SystemFonts.MessageFontFamily;
                        m_triggeredAlarmsWindow.FontSize = value is not null
                            ? PointsToPixels(value.Size)
                            : System.Windows.SystemFonts.MessageFontSize;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Drops the licence subscription on the previous ADM first. If the tool is not yet
    /// initialized, it builds the engine and commands now when the new ADM is licensed, and in any
    /// case subscribes so the licence handler can build them later. The engine is detached and the
    /// pop-up closed before the base reacts, then the definitions and the engine are pointed at the
    /// new ADM, which may be null.
    /// </summary>
    protected override void OnADMChanged()
    {
        CleanUpADM();

        if (!m_isInitialized && ADM is not null)
        {
            if (ADM.IsRealTimeDataLicensed)
            {
                Initialize();
                m_isInitialized = true;
            }

            m_localADM = ADM;
            m_localADM.IsRealTimeDataLicensedChanged += m_localADM_IsRealTimeDataLicensedChanged;
        }

        if (m_engine is not null)
        {
            m_engine.ADM = null;
        }

        CloseTriggeredAlarmsWindow();
        base.OnADMChanged();
        m_definitions.ADM = ADM;
        if (m_engine is not null)
        {
            m_engine.ADM = ADM;
        }
    }

    /// <summary>
    /// The editor gets a clone, so closing it without applying leaves m_definitions untouched;
    /// changes arrive only through the OnApply callback. ShowDialog blocks until the editor closes,
    /// and the view model is disposed afterward.
    /// </summary>
    private bool OpenEditor()
    {
        var alarmsEditor = new Definitions.Views.AlarmsEditor();
        var definitions = CloneDefinitions(m_definitions);
        using (var viewModel = new Definitions.ViewModels.AlarmDefinitionsViewModel(alarmsEditor, definitions, OnApply))
        {
            alarmsEditor.DataContext = viewModel;
            if (ParentWindowHandle != System.IntPtr.Zero)
            {
                var interopHelper = new System.Windows.Interop.WindowInteropHelper(alarmsEditor);
                interopHelper.Owner = ParentWindowHandle;
            }
            alarmsEditor.ShowDialog();
        }

        return true;
    }

    /// <summary>
    /// Export reads the live definitions directly and changes nothing, so no saved-state change is
    /// raised.
    /// </summary>
    private bool ExportDefinitions()
    {
        var exportWizard = new Toolbox.Controls.Definitions.Views.ExportWizard(Definitions.DefinitionsResources.PopUpAlarmName, Definitions.DefinitionsResources.PopUpAlarmsName)
        {
            DataContext = new Definitions.ViewModels.ExportAlarmsViewModel(m_definitions)
        };
        if (ParentWindowHandle != System.IntPtr.Zero)
        {
            var interopHelper = new System.Windows.Interop.WindowInteropHelper(exportWizard);
            interopHelper.Owner = ParentWindowHandle;
        }
        exportWizard.ShowDialog();

        return true;
    }

    /// <summary>
    /// The import view model is handed the live definitions rather than a clone. Export
    /// availability is refreshed whatever the dialog returns.
    /// </summary>
    private bool ImportDefinitions()
    {
        var importWizard = new Toolbox.Controls.Definitions.Views.ImportWizard(Definitions.DefinitionsResources.PopUpAlarmName, Definitions.DefinitionsResources.PopUpAlarmsName)
        {
            DataContext = new Definitions.ViewModels.ImportAlarmsViewModel(m_definitions)
        };
        if (ParentWindowHandle != System.IntPtr.Zero)
        {
            var interopHelper = new System.Windows.Interop.WindowInteropHelper(importWizard);
            interopHelper.Owner = ParentWindowHandle;
        }
        var result = importWizard.ShowDialog();
        UpdateCanExport();

        // Only a true dialog result, not false or null, marks the saved state as changed.
        if (result is not null && result.HasValue && result.Value)
        {
            OnPropertyChanged(s_persistedStateChangedEventArgs);
        }

        return true;
    }

    /// <summary>
    /// Clones again, so the editor's copy, still held by its view model, cannot alter the live set.
    /// It relies on Initialize having run, because m_engine and m_exportCommand are dereferenced
    /// with !.
    /// </summary>
    private void OnApply(Definitions.AlarmDefinitions definitions)
    {
        m_definitions = CloneDefinitions(definitions);
        UpdateCanExport();
        m_engine!.UpdateDefinitions(m_definitions);
        OnPropertyChanged(s_persistedStateChangedEventArgs);
    }

    /// <summary>
    /// Deep copy made by writing the source to one MemoryStream and reading it back into a new
    /// instance; the writer is told to leave the stream open. ADM is assigned from the source
    /// afterward.
    /// </summary>
    private static Definitions.AlarmDefinitions CloneDefinitions(Definitions.AlarmDefinitions definitions)
    {
        Definitions.AlarmDefinitions clone = new();
        using (var memoryStream = new System.IO.MemoryStream())
        {
            using (var writer = new System.IO.BinaryWriter(memoryStream, System.Text.Encoding.Default, true))
            {
                using var reader = new System.IO.BinaryReader(memoryStream);
                definitions.Serialize(writer);
                // Rewinding is required, otherwise the reader would start at the end of what was
                // written and find no data.
                memoryStream.Position = 0;
                clone.Deserialize(reader);
            }
        }
        clone.ADM = definitions.ADM;
        return clone;
    }

    /// <summary>
    /// Shows the pop-up when the engine reports any triggered alarm and closes it when none remain.
    /// </summary>
    private void m_engine_AnyTriggeredChanged(object? sender, System.EventArgs e)
    {
        if (m_engine!.AnyTriggered)
        {
            ShowTriggeredAlarmsWindow();
        }
        else
        {
            CloseTriggeredAlarmsWindow();
        }
    }

    /// <summary>
    /// On gaining the licence it builds the engine and commands once. On losing it, it disposes the
    /// engine, closes the pop-up and removes group 0 until Commands is empty, so a later Initialize
    /// adds fresh groups instead of duplicates.
    /// </summary>
    private void m_localADM_IsRealTimeDataLicensedChanged(object? sender, System.EventArgs e)
    {
        if (ADM!.IsRealTimeDataLicensed)
        {
            if (!m_isInitialized)
            {
                Initialize();
                m_isInitialized = true;
            }
        }
        else if (m_isInitialized)
        {
            CloseEngine();
            while (Commands.Any())
            {
                RemoveCommandGroup(0);
            }
            m_isInitialized = false;
        }
    }

    /// <summary>
    /// The flag stops a second pop-up thread. The caller's dispatcher is captured for the view
    /// model. A new background STA thread owns the window and runs its own dispatcher loop, so the
    /// pop-up runs independently and does not keep the process alive.
    /// </summary>
    private void ShowTriggeredAlarmsWindow()
    {
        if (!m_showingAlarmsWindow)
        {
            m_showingAlarmsWindow = true;
            var mainThreadDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            System.Threading.Thread alarmsThread = new((System.Threading.ThreadStart)delegate
            {
                // Set on the pop-up thread; the appearance setters use it to reach this window.
                m_uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                m_triggeredAlarmsWindow = new Engine.Views.TriggeredAlarmsWindow
                {
                    DataContext = new Engine.ViewModels.AlarmEngineViewModel(m_engine!, mainThreadDispatcher),
                    FontFamily = m_font is not null
                        ? new System.Windows.Media.FontFamily(m_font.FontFamily.Name)
                        : System.Windows.SystemFonts.MessageFontFamily,
                    FontSize = m_font is not null
                        ? PointsToPixels(m_font.Size)
                        : System.Windows.SystemFonts.MessageFontSize
                };
                m_triggeredAlarmsWindow.Resources["BackgroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(m_backgroundColor.R, m_backgroundColor.G, m_backgroundColor.B));
                m_triggeredAlarmsWindow.Resources["ForegroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(m_foregroundColor.R, m_foregroundColor.G, m_foregroundColor.B));
                m_triggeredAlarmsWindow.Resources["GridBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(m_gridColor.R, m_gridColor.G, m_gridColor.B)) { Opacity = s_gridOpacity };
                if (ParentWindowHandle != System.IntPtr.Zero)
                {
                    var interopHelper = new System.Windows.Interop.WindowInteropHelper(m_triggeredAlarmsWindow);
                    interopHelper.Owner = ParentWindowHandle;
                }
                // The local copy lets Closed shut down this thread's dispatcher even after
                // m_uiDispatcher is cleared, which ends Dispatcher.Run and lets the thread finish.
                var uiDispatcher = m_uiDispatcher;
                m_triggeredAlarmsWindow.Closed += (object s, System.EventArgs e) => uiDispatcher.InvokeShutdown();
                m_triggeredAlarmsWindow.Show();
                // Signalled only after Show, so CloseTriggeredAlarmsWindow, which waits on this
                // event, never reaches the window before it exists.
                m_showingAlarmsResetEvent.Set();
                System.Windows.Threading.Dispatcher.Run();
            })
            {
                IsBackground = true,
                Name = "Pop-Up Alarms"
            };
            // WPF windows need an STA thread, and the apartment must be set before Start.
            alarmsThread.SetApartmentState(System.Threading.ApartmentState.STA);
            alarmsThread.Start();
        }
    }

    /// <summary>
    /// Waits for the pop-up thread's signal, then closes the window on its owning thread, directly
    /// if already there or else queued. The fields are cleared at once, without waiting for the
    /// queued close. Because the auto-reset event is consumed by this wait, each show pairs with
    /// one close.
    /// </summary>
    private void CloseTriggeredAlarmsWindow()
    {
        if (m_showingAlarmsWindow)
        {
            m_showingAlarmsResetEvent.WaitOne();
            if (m_triggeredAlarmsWindow!.Dispatcher.CheckAccess())
            {
                m_triggeredAlarmsWindow!.ForceClose();
            }
            else
            {
                var triggeredAlarmsWindow = m_triggeredAlarmsWindow!;
                m_triggeredAlarmsWindow.Dispatcher.InvokeAsync(triggeredAlarmsWindow.ForceClose);
            }
            m_triggeredAlarmsWindow = null;
            m_uiDispatcher = null;
            m_showingAlarmsWindow = false;
        }
    }

    /// <summary>
    /// Export is enabled when there is at least one alarm or qualifier, so a new tool with its two
    /// default qualifiers can export.
    /// </summary>
    private void UpdateCanExport()
    {
        m_exportCommand!.Enabled = m_definitions.Alarms.Any() || m_definitions.Qualifiers.Any();
    }

    private static double PointsToPixels(double points) => points * s_pixelsPerPoint;

    /// <summary>
    /// Unsubscribes before disposing so the engine cannot call back. A second call finds m_engine
    /// null and only repeats the window close, which does nothing when no pop-up is shown.
    /// </summary>
    private void CloseEngine()
    {
        if (m_engine is not null)
        {
            m_engine.AnyTriggeredChanged -= m_engine_AnyTriggeredChanged;
            m_engine.Dispose();
            m_engine = null;
        }
        CloseTriggeredAlarmsWindow();
    }

    private void CleanUpADM()
    {
        if (m_localADM is not null)
        {
            m_localADM.IsRealTimeDataLicensedChanged -= m_localADM_IsRealTimeDataLicensedChanged;
            m_localADM = null;
        }
    }

    /// <summary>
    /// One shared instance, raised whenever saved definitions change through apply or a successful
    /// import.
    /// </summary>
    private static readonly System.ComponentModel.PropertyChangedEventArgs s_persistedStateChangedEventArgs = new("persisted state");

    /// <summary>
    /// Written by GetObjectData; streams with a higher value are rejected.
    /// </summary>
    private const int s_currentVersion = 1;
    private const double s_gridOpacity = 0.6;
    /// <summary>
    /// 96 device-independent pixels per inch divided by 72 points per inch, so 9 points become 12
    /// pixels.
    /// </summary>
    private const double s_pixelsPerPoint = 96.0 / 72.0;

    /// <summary>
    /// True while the engine and commands built by Initialize exist.
    /// </summary>
    private bool m_isInitialized = false;
    private Definitions.AlarmDefinitions m_definitions = new();
    private Engine.AlarmEngine? m_engine;
    private bool m_showingAlarmsWindow = false;
    /// <summary>
    /// Set by the pop-up thread once its window is shown.
    /// </summary>
    private System.Threading.AutoResetEvent m_showingAlarmsResetEvent = new(false);
    private Engine.Views.TriggeredAlarmsWindow? m_triggeredAlarmsWindow;
    private System.Drawing.Color m_backgroundColor = System.Drawing.Color.White;
    private System.Drawing.Color m_foregroundColor = System.Drawing.Color.Black;
    private System.Drawing.Color m_gridColor = System.Drawing.Color.DarkGray;
    /// <summary>
    /// Dispatcher of the pop-up thread, or null when no pop-up exists.
    /// </summary>
    private System.Windows.Threading.Dispatcher? m_uiDispatcher = null;
    /// <summary>
    /// The ADM whose licence-changed event is currently subscribed.
    /// </summary>
    private ADM? m_localADM;
    private CommandGroup? m_basicFunctions;
    private Command? m_exportCommand;
    private CommandGroup? m_wizardFunctions;
    private System.Drawing.Font? m_font = null;
}
