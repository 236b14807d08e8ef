/*
 * Backs a page that cuts a video clip from the active data selection of a comparison task,
 * previews it, and uploads it first to YouTube and then to a second account service. The
 * constructor subscribes to task, data-selection and account events, and those handlers re-raise
 * property and command-state notifications so bindings and button enablement follow the current
 * selection and login state. Preview and upload share one sequence of dialog flags: ShowProgress
 * opens the progress dialog with a fresh cancellation source, the async work runs, and
 * HideProgress clears both afterwards, while ShowError and ShowPreview swap the other dialogs. The
 * generated clip is owned here and disposed whenever it is replaced or the view model is disposed.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.Live.Sdk;
using Qualefen.Toolbox.Accounts;
using Qualefen.Toolbox.Assets;
using Qualefen.Toolbox.CarAnalysis.Properties;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.ViewModels;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Unity;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays;
using Qualefen.UI;

#endregion

namespace Qualefen.Toolbox.CarAnalysis.ViewModels
{
  /// <summary>
  /// Most user-editable options are written to Settings.Default and saved on every change, so the
  /// next instance starts with the last values; Title and Description are not persisted.
  /// </summary>
  public class SharePageViewModel : NotificationObject, IDisposable
  {
    #region Constants and Fields

    /// <summary>
    /// Clips shorter than this after clamping to the end of the task are refused by
    /// ExecutePreviewClipCommand; the same value is exposed through MinimumDurationSeconds for
    /// binding.
    /// </summary>
    private static readonly TimeSpan s_minimumClipDuration = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Held to attach and detach task events and to read the cursor; set to null once the task
    /// terminates, after which HookupDataSelection finds no task and no new selection is attached.
    /// </summary>
    private DordaVio.DataAnalysis.Task m_task;
    /// <summary>
    /// The task's active selection at the last hookup; its handlers are detached in
    /// CleanUpDataSelection before the field changes, so a replaced selection stops calling back
    /// into this instance.
    /// </summary>
    private DataSelection m_dataSelection;

    private bool m_useLapSelection;
    /// <summary>
    /// The manually chosen clip length; DurationSeconds returns it only when lap selection is off,
    /// and returns the lap range otherwise.
    /// </summary>
    private double m_durationSeconds;
    private string m_title = Resources.DefaultClipTitle;
    private string m_description;
    private PrivacySetting m_privacySetting;
    private bool m_includeAudio;
    private bool m_applyAdditionalCompression;

    private bool m_showProgressDialog;
    private string m_progressMessage;
    private uint m_progress;

    private bool m_showPreviewDialog;

    private bool m_showErrorDialog;
    private string m_errorMessage;
    private string m_errorCaption;

    private bool m_showSuccessDialog;

    /// <summary>
    /// Non-null only between ShowProgress and HideProgress; its token goes to clip generation and
    /// to both uploads, and CancelCommand is enabled only while it exists.
    /// </summary>
    private CancellationTokenSource m_cancellationSource;
    /// <summary>
    /// Owned by this instance and disposed when replaced through GeneratedClip, when a generation
    /// attempt fails, or on Dispose.
    /// </summary>
    private SubClip m_generatedClip;

    #endregion

    #region Construction

    /// <summary>
    /// Registers itself in the global container first, then attaches to the task and its current
    /// data selection. DataSource.Task is read only here, so the task is fixed for the life of this
    /// instance. Persisted settings are copied straight into the fields, bypassing the setters, so
    /// nothing is saved back or notified during construction.
    /// </summary>
    public SharePageViewModel(IComparisonTaskSource taskSource, MetricAliasResolver metricAliasResolver, IUnityContainer container)
    {
      // Register this instance of the SharePageViewModel to make it available in the global context for convenient bindings
      PrismUnityContainer.Instance.RegisterInstance(this);

      DataSource = taskSource;
      MetricAliasResolver = metricAliasResolver;

      m_task = DataSource.Task;
      m_task.Terminating += m_task_Terminating;
      m_task.ActiveDataSelectionChanged += m_task_ActiveDataSelectionChanged;
      HookupDataSelection();

      PreviewClipCommand = new DelegateCommand(ExecutePreviewClipCommand, CanExecutePreviewClipCommand);
      NavigateToYouTubeTermsOfServiceCommand = new DelegateCommand(ExecuteNavigateToYouTubeTermsOfServiceCommand);
      UploadClipCommand = new DelegateCommand(ExecuteUploadClipCommand, CanExecuteUploadClipCommand);
      CancelCommand = new DelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand);
      CloseCommand = new DelegateCommand(ExecuteCloseCommand, CanExecuteCloseCommand);
      NavigateToClipCommand = new DelegateCommand(ExecuteNavigateToClipCommand, CanExecuteNavigateToClipCommand);

      Accounts = new AccountsViewModel(container);
      Accounts.QualefenLive.StatusChanged += QualefenLive_StatusChanged;
      Accounts.YouTube.StatusChanged += YouTube_StatusChanged;

      m_useLapSelection = Settings.Default.UseLapSelectionToDefineClip;
      m_durationSeconds = Settings.Default.DefaultClipDurationInSeconds;
      m_privacySetting = Settings.Default.PrivacySetting;
      m_includeAudio = Settings.Default.IncludeAudioInClip;
      m_applyAdditionalCompression = Settings.Default.ApplyAdditionalClipCompression;
    }
    #endregion

    #region Destruction

    public void Dispose()
    {
      // Runs the shared cleanup with disposing set to true and suppresses finalization; the
      // virtual overload is the extension point for derived types.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Detaching from the task also detaches from the data selection, so neither can call the
        // handlers after disposal.
        CleanUpTask();

        if (m_generatedClip != null)
        {
          m_generatedClip.Dispose();  // deletes the clip
          m_generatedClip = null;
        }
      }
    }
    #endregion

    #region Public Properties

    public IComparisonTaskSource DataSource { get; private set; }
    /// <summary>
    /// True only when a selection is hooked up and it has an outing; refreshed by the
    /// active-selection and outing-changed handlers.
    /// </summary>
    public bool IsOutingLoaded { get { return (m_dataSelection != null) && (m_dataSelection.Outing != null); } }
    public MetricAliasResolver MetricAliasResolver { get; private set; }
    /// <summary>
    /// Both accounts must be logged in, because an upload goes to YouTube first and then to the
    /// second service; each account's status handler raises this and re-checks PreviewClipCommand.
    /// </summary>
    public bool IsLoggedIn { get { return (Accounts.QualefenLive.Status == AccountStatus.LoggedIn) && (Accounts.YouTube.Status == AccountStatus.LoggedIn); } }
    public AccountsViewModel Accounts { get; private set; }

    public string GeneratedClipDuration
    {
      get
      {
        // Empty until a clip exists; otherwise the clip's own duration, which can be shorter than
        // DurationString because the requested length may have been clamped to the end of the
        // task.
        if (m_generatedClip == null)
          return string.Empty;
        int timeSecondsPrecision = Convert.ToInt32(ToolboxAssets.TimeSecondsPrecision);
        return m_generatedClip.Duration.ToMinutesAndSecondsString(precision: timeSecondsPrecision);
      }
    }

    public SubClip GeneratedClip
    {
      get { return m_generatedClip; }
      set
      {
        // Replacing the clip disposes the previous instance first, so no caller may keep using an
        // old clip after assigning a new one; assigning the current instance again does nothing.
        // Upload and navigation both depend on the clip, so their commands are re-checked.
        if (m_generatedClip != value)
        {
          if (m_generatedClip != null)
            m_generatedClip.Dispose();
          m_generatedClip = value;
          RaisePropertyChanged(() => GeneratedClip);
          RaisePropertyChanged(() => GeneratedClipDuration);
          UploadClipCommand.RaiseCanExecuteChanged();
          NavigateToClipCommand.RaiseCanExecuteChanged();
        }
      }
    }

    public bool UseLapSelection
    {
      get { return m_useLapSelection; }
      set
      {
        // Switching modes changes where DurationSeconds reads from, so the duration notifications
        // are raised along with this one.
        if (m_useLapSelection != value)
        {
          m_useLapSelection = value;
          Settings.Default.UseLapSelectionToDefineClip = value;
          Settings.Default.Save();

          RaisePropertyChanged(() => UseLapSelection);
          RaisePropertyChanged(() => DurationSeconds);
          RaisePropertyChanged(() => DurationString);
        }
      }
    }

    public double DurationSeconds
    {
      get
      {
        double seconds = 0;
        // Example: with lap selection on and a selected region of 83.5 s, 83.5 is returned
        // whatever was typed; with it off, the stored manual value is returned. With lap selection
        // on and no selection, 0 is returned.
        if (m_useLapSelection)
        {
          if (m_dataSelection != null)
            seconds = m_dataSelection.TimeRegion.RangeSeconds;
        }
        else
        {
          seconds = m_durationSeconds;
        }
        return seconds;
      }
      set
      {
        // Always stores the manual value, even when lap selection is on; in that case the getter
        // keeps reporting the lap range and the stored value shows only after switching modes.
        if (m_durationSeconds != value)
        {
          m_durationSeconds = value;
          Settings.Default.DefaultClipDurationInSeconds = value;
          Settings.Default.Save();

          RaisePropertyChanged(() => DurationSeconds);
          RaisePropertyChanged(() => DurationString);
        }
      }
    }

    public string DurationString
    {
      get
      {
        // Example: 83.5 s becomes a TimeSpan of 1 minute 23.5 seconds, which the
        // minutes-and-seconds extension formats with the precision read from the toolbox assets.
        TimeSpan timeSpan = TimeSpan.FromSeconds(DurationSeconds);
        int timeSecondsPrecision = Convert.ToInt32(ToolboxAssets.TimeSecondsPrecision);
        return timeSpan.ToMinutesAndSecondsString(precision: timeSecondsPrecision);
      }
    }

    public double MinimumDurationSeconds
    {
      get { return s_minimumClipDuration.TotalSeconds; }
    }

    public string Title
    {
      get { return m_title; }
      set
      {
        // An empty title keeps preview disabled, so every change re-checks the preview command.
        if (m_title != value)
        {
          m_title = value;
          RaisePropertyChanged(() => Title);
          PreviewClipCommand.RaiseCanExecuteChanged();
        }
      }
    }

    public string Description
    {
      get { return m_description; }
      set
      {
        if (m_description != value)
        {
          m_description = value;
          RaisePropertyChanged(() => Description);
        }
      }
    }

    public PrivacySetting PrivacySetting
    {
      get { return m_privacySetting; }
      set
      {
        // Saved immediately and passed to the YouTube upload call as the video's privacy choice.
        if (m_privacySetting != value)
        {
          m_privacySetting = value;
          Settings.Default.PrivacySetting = value;
          Settings.Default.Save();
        }
      }
    }

    public bool IncludeAudio
    {
      get { return m_includeAudio; }
      set
      {
        // Saved immediately; it is read when a SubClip is constructed, so a change only affects
        // the next preview.
        if (m_includeAudio != value)
        {
          m_includeAudio = value;
          Settings.Default.IncludeAudioInClip = value;
          Settings.Default.Save();
        }
      }
    }

    public bool ApplyAdditionalCompression
    {
      get { return m_applyAdditionalCompression; }
      set
      {
        // Saved immediately; like IncludeAudio it is captured when the next SubClip is
        // constructed.
        if (m_applyAdditionalCompression != value)
        {
          m_applyAdditionalCompression = value;
          Settings.Default.ApplyAdditionalClipCompression = value;
          Settings.Default.Save();
        }
      }
    }

    public bool ShowProgressDialog
    {
      get { return m_showProgressDialog; }
      private set
      {
        // Preview and upload are blocked while progress is shown and cancel depends on it, so all
        // three commands are re-evaluated.
        if (m_showProgressDialog != value)
        {
          m_showProgressDialog = value;
          RaisePropertyChanged(() => ShowProgressDialog);
          PreviewClipCommand.RaiseCanExecuteChanged();
          UploadClipCommand.RaiseCanExecuteChanged();
          CancelCommand.RaiseCanExecuteChanged();
        }
      }
    }

    public string ProgressMessage
    {
      get { return m_progressMessage; }
      private set
      {
        if (m_progressMessage != value)
        {
          m_progressMessage = value;
          RaisePropertyChanged(() => ProgressMessage);
        }
      }
    }

    public uint Progress
    {
      get { return m_progress; }
      private set
      {
        // Set from the clip's generation progress events and reset to 0 by ShowProgress; the
        // upload steps do not update it.
        if (m_progress != value)
        {
          m_progress = value;
          RaisePropertyChanged(() => Progress);
        }
      }
    }

    public bool ShowErrorDialog
    {
      get { return m_showErrorDialog; }
      private set
      {
        // Set only by ShowError and cleared only by CloseCommand.
        if (m_showErrorDialog != value)
        {
          m_showErrorDialog = value;
          RaisePropertyChanged(() => ShowErrorDialog);
          CloseCommand.RaiseCanExecuteChanged();
        }
      }
    }

    public string ErrorMessage
    {
      get { return m_errorMessage; }
      private set
      {
        if (m_errorMessage != value)
        {
          m_errorMessage = value;
          RaisePropertyChanged(() => ErrorMessage);
        }
      }
    }

    public string ErrorCaption
    {
      get { return m_errorCaption; }
      private set
      {
        if (m_errorCaption != value)
        {
          m_errorCaption = value;
          RaisePropertyChanged(() => ErrorCaption);
        }
      }
    }

    public bool ShowPreviewDialog
    {
      get { return m_showPreviewDialog; }
      private set
      {
        // While the preview is open, preview is disabled and upload becomes possible; the upload
        // command requires this flag to be true.
        if (m_showPreviewDialog != value)
        {
          m_showPreviewDialog = value;
          RaisePropertyChanged(() => ShowPreviewDialog);
          PreviewClipCommand.RaiseCanExecuteChanged();
          UploadClipCommand.RaiseCanExecuteChanged();
        }
      }
    }

    public bool ShowSuccessDialog
    {
      get { return m_showSuccessDialog; }
      private set
      {
        // Set only after both uploads succeed and cleared by CloseCommand.
        if (m_showSuccessDialog != value)
        {
          m_showSuccessDialog = value;
          RaisePropertyChanged(() => ShowSuccessDialog);
          PreviewClipCommand.RaiseCanExecuteChanged();
        }
      }
    }

    /// <summary>
    /// Read from settings on every access and handed to the shell by the terms-of-service command.
    /// </summary>
    public string YouTubeTermsOfServiceUrl { get { return Settings.Default.YouTubeTermsOfServiceUrl; } }
    #endregion Properties

    #region Event Handlers

    void CleanUpTask()
    {
      // The selection is released before the task's handlers are detached; afterwards m_task is
      // null, so HookupDataSelection can attach nothing until a new instance is created.
      CleanUpDataSelection();

      if (m_task != null)
      {
        m_task.Terminating -= m_task_Terminating;
        m_task.ActiveDataSelectionChanged -= m_task_ActiveDataSelectionChanged;
        m_task = null;
      }
    }

    void HookupDataSelection()
    {
      // Dropping the previous selection first means calling this twice never leaves handlers
      // attached to two selections. If the task has no active selection the field stays null and
      // preview stays disabled.
      CleanUpDataSelection();

      if (m_task != null)
      {
        m_dataSelection = m_task.ActiveDataSelection;
        if (m_dataSelection != null)
        {
          m_dataSelection.Terminating += m_dataSelection_Terminating;
          m_dataSelection.OutingChanged += m_dataSelection_OutingChanged;
          m_dataSelection.TimesChanged += m_dataSelection_TimesChanged;
        }
      }
    }

    void CleanUpDataSelection()
    {
      if (m_dataSelection != null)
      {
        m_dataSelection.Terminating -= m_dataSelection_Terminating;
        m_dataSelection.OutingChanged -= m_dataSelection_OutingChanged;
        m_dataSelection.TimesChanged -= m_dataSelection_TimesChanged;
        m_dataSelection = null;
      }
    }

    void m_task_Terminating(object sender, EventArgs e)
    {
      CleanUpTask();
    }

    void m_task_ActiveDataSelectionChanged(object sender, EventArgs e)
    {
      // Handlers are rebound before notifications are raised, so bindings that re-read
      // DurationSeconds and IsOutingLoaded see the new selection. HookupDataSelection repeats the
      // clean-up, which then finds nothing to do.
      CleanUpDataSelection();
      HookupDataSelection();

      RaisePropertyChanged(() => DurationSeconds);
      RaisePropertyChanged(() => DurationString);
      RaisePropertyChanged(() => IsOutingLoaded);
      PreviewClipCommand.RaiseCanExecuteChanged();
    }

    void m_dataSelection_TimesChanged(object sender, EventArgs e)
    {
      // A changed time range alters the lap-based duration and may leave TimeRegions empty, so the
      // duration text and preview availability are refreshed.
      RaisePropertyChanged(() => DurationSeconds);
      RaisePropertyChanged(() => DurationString);
      PreviewClipCommand.RaiseCanExecuteChanged();
    }

    void m_dataSelection_Terminating(object sender, EventArgs e)
    {
      // Releases the selection without raising notifications; DurationSeconds and IsOutingLoaded
      // reflect the null selection on their next read.
      CleanUpDataSelection();
    }

    void m_dataSelection_OutingChanged(object sender, EventArgs e)
    {
      RaisePropertyChanged(() => IsOutingLoaded);
      PreviewClipCommand.RaiseCanExecuteChanged();
    }

    private void QualefenLive_StatusChanged(object sender, EventArgs e)
    {
      // Either account's status feeds IsLoggedIn, so each change re-evaluates it and the preview
      // command.
      RaisePropertyChanged(()=>IsLoggedIn);
      PreviewClipCommand.RaiseCanExecuteChanged();
    }

    private void YouTube_StatusChanged(object sender, EventArgs e)
    {
      RaisePropertyChanged(() => IsLoggedIn);
      PreviewClipCommand.RaiseCanExecuteChanged();
    }
    #endregion

    #region Methods

    void subClip_GenerationProgress(object sender, ClipGenerationProgressEventArgs e)
    {
      // Attached to the clip only while Generate runs, and detached on every path afterwards.
      Progress = e.Progress;
    }

    void ShowProgress(string message)
    {
      // A new cancellation source is made for each operation, so a cancel from an earlier run
      // cannot reach this one. Hiding the preview here also disables UploadClipCommand while the
      // operation runs.
      m_cancellationSource = new CancellationTokenSource();
      Progress = 0;
      ShowPreviewDialog = false;
      ShowProgressDialog = true;
      ProgressMessage = message;
    }

    void HideProgress()
    {
      // Clearing the source before the flag means CancelCommand's re-check, raised by the flag
      // change, already sees it gone. Error, preview and success flags are left alone, so a result
      // shown during the operation stays visible.
      m_cancellationSource = null;
      ShowProgressDialog = false;
      ProgressMessage = string.Empty;
    }

    void ShowPreview()
    {
      // Called only after a successful generation; HideProgress runs afterwards and finds the
      // progress flag already false.
      ShowProgressDialog = false;
      ShowPreviewDialog = true;
    }

    void ShowError(string message, string caption)
    {
      // Leaves the progress dialog open; every caller reaches HideProgress afterwards, which
      // closes it.
      ShowPreviewDialog = false;
      ShowErrorDialog = true;
      ErrorCaption = caption;
      ErrorMessage = message;
    }

    /// <summary>
    /// Used only for the statistics sent to QualefenLive.
    /// </summary>
    static double EnsureNotNaN(double value)
    {
      // Example: NaN becomes 0 and 12.3 stays 12.3; positive or negative infinity is not NaN and
      // passes through unchanged.
      return double.IsNaN(value) ? 0 : value;
    }
    #endregion

    #region Commands

    #region PreviewClipCommand

    public DelegateCommand PreviewClipCommand { get; private set; }

    async void ExecutePreviewClipCommand()
    {
      if (CanExecutePreviewClipCommand())
      {
        // ShowProgress disables preview and upload; the previous clip is then released through the
        // GeneratedClip setter before a new one is built.
        ShowProgress(Resources.ProgressMessage_GeneratingClip);
        GeneratedClip = null;

        // Offsets are measured from the start of the first time region. Example: first region at
        // tick 1,000,000 and selected region at 51,000,000 give a 5 s offset; without lap
        // selection the task cursor, taken as ticks, is added, so a cursor of 20 s moves the start
        // to 25 s.
        long taskStartTicks = m_dataSelection.TimeRegions.First().Start;
        TimeSpan startOffset = new TimeSpan(m_dataSelection.TimeRegion.Start - taskStartTicks);
        if (!UseLapSelection)
          startOffset = startOffset + TimeSpan.FromTicks(m_task.Cursor);
        TimeSpan duration = TimeSpan.FromSeconds(DurationSeconds);
        // The requested length is clamped to what remains before the end of the last region.
        // Example: task length 60 s, start 55 s, requested 30 s gives 5 s, below the 10 s minimum,
        // so the too-short error is shown.
        TimeSpan taskDuration = TimeSpan.FromTicks(m_dataSelection.TimeRegions.Last().End - taskStartTicks);
        if (startOffset + duration > taskDuration)
          duration = taskDuration - startOffset;

        if (duration >= s_minimumClipDuration)
        {
          // The clip captures the current lap-selection, audio and compression choices when it is
          // constructed.
          SubClip subClip = new SubClip(m_dataSelection, MetricAliasResolver, startOffset.Ticks, duration, UseLapSelection, IncludeAudio, ApplyAdditionalCompression, 0.3);

          subClip.GenerationProgress += subClip_GenerationProgress;
          bool generated = false;
          // Cancellation leaves generated false without an error dialog, and any other exception
          // shows its message. A false result with no exception shows no error; in all three cases
          // the clip is disposed below.
          try
          {
            generated = await subClip.Generate(m_cancellationSource.Token);
          }
          catch (TaskCanceledException)
          {
            Debug.WriteLine("Clip generation was cancelled");
          }
          catch (Exception ex)
          {
            ShowError(ex.Message, Resources.ErrorCaption_ClipGenerationFailed);
          }
          subClip.GenerationProgress -= subClip_GenerationProgress;

          if (generated)
          {
            // Assigning through the property raises the duration text and upload command changes;
            // upload becomes possible once ShowPreview opens the preview.
            GeneratedClip = subClip;
            ShowPreview();
          }
          else
          {
            subClip.Dispose();  // delete the local file
            subClip = null;
          }
        }
        else
        {
          ShowError(Resources.ErrorMessage_ClipTooShortUsingTimePlusDuration, Resources.ErrorCaption_ClipGenerationFailed);
        }

        // Runs on every path, including the too-short case, because ShowProgress was called
        // unconditionally above.
        HideProgress();
      }
    }

    bool CanExecutePreviewClipCommand()
    {
      // Requires both logins, no progress or preview dialog open, a selection with at least one
      // time region, and a non-empty title.
      return IsLoggedIn && !ShowProgressDialog && !ShowPreviewDialog && (m_dataSelection != null) && (m_dataSelection.TimeRegions != null) && m_dataSelection.TimeRegions.Any() && !string.IsNullOrEmpty(Title);
    }
    #endregion

    #region NavigateToYouTubeTermsOfService

    public DelegateCommand NavigateToYouTubeTermsOfServiceCommand { get; private set; }

    void ExecuteNavigateToYouTubeTermsOfServiceCommand()
    {
      // Hands the URL from settings to the shell, which opens it with the system's default
      // handler.
      Process.Start(YouTubeTermsOfServiceUrl);
    }
    #endregion

    #region UploadClipCommand

    public DelegateCommand UploadClipCommand { get; private set; }

    async void ExecuteUploadClipCommand()
    {
      if (CanExecuteUploadClipCommand())
      {
        // Starts false so that a failed or cancelled YouTube step skips the success dialog without
        // further checks.
        bool success = false;

        // The YouTube upload must succeed first, because its video id is part of the record sent
        // to QualefenLive. If it fails, the second step never runs.
        YouTubeUploadClipResult youTubeUploadResult = await UploadClipToYouTube();
        if ((youTubeUploadResult != null) && youTubeUploadResult.Success)
        {
          success = await UploadClipToQualefenLive(youTubeUploadResult.YouTubeId);
        }
        // Reached only when both steps report success; a failure has already shown an error dialog
        // unless it was cancelled.
        if (success)
        {
          ShowSuccessDialog = true;
        }

        // One HideProgress covers both upload steps. The QualefenLive step only changes the
        // message and reuses the cancellation source made for the YouTube step, so one Cancel
        // stops either step.
        HideProgress();
      }
    }

    async Task<YouTubeUploadClipResult> UploadClipToYouTube()
    {
      // Also closes the preview, which disables UploadClipCommand, so the upload cannot be started
      // twice while this runs.
      ShowProgress(Resources.ProgressMessage_UploadingClipToYouTube);

      YouTubeUploadClipResult result = null;
      // Marks a cancellation or exception, so the generic failure text is not shown on top of it.
      bool handled = false;

      try
      {
        // The generated file is opened read-only and stays open only while the YouTube call runs;
        // the using block closes it whether the call completes or throws.
        using (FileStream clipStream = new FileStream(m_generatedClip.ClipPath, FileMode.Open, FileAccess.Read))
        {
          result = await Accounts.YouTube.UploadClipAsync(clipStream, this.Title, this.Description, null, m_cancellationSource.Token, this.PrivacySetting);
        }
      }
      catch (TaskCanceledException)
      {
        Debug.WriteLine("Upload of clip to YouTube was cancelled");
        handled = true;
      }
      catch (Exception ex)
      {
        ShowError(ex.Message, Resources.ErrorCaption_YouTubeUploadFailed);
        handled = true;
      }

      // Only a non-null result carries its own message. Otherwise, unless the call was cancelled
      // or threw, the generic resource text is shown.
      if (result != null)
      {
        if (!result.Success)
        {
          ShowError(result.Message, Resources.ErrorCaption_YouTubeUploadFailed);
        }
      }
      else if (!handled)
      {
        ShowError(Resources.ErrorMessage_YouTubeUploadFailed, Resources.ErrorCaption_YouTubeUploadFailed);
      }
      return result;
    }

    async Task<bool> UploadClipToQualefenLive(string youTubeClipId)
    {
      bool success = false;

      // The progress dialog stays open and only its message changes, keeping the same cancellation
      // token in use.
      ProgressMessage = Resources.ProgressMessage_UploadingClipToQualefenLive;

      SubClip subClip = GeneratedClip;

      // The record pairs the YouTube id with location, recording time, bounding box, starting
      // altitude and driving statistics read from the generated clip; NaN statistics are reported
      // as 0.
      var clip = new Clip
      {
        Location = subClip.Location,
        TimeRecorded = subClip.TimeRecorded,
        VideoID = youTubeClipId,
        SouthLatitudeDegrees = subClip.SouthLatitudeDegrees,
        WestLongitudeDegrees = subClip.WestLongitudeDegrees,
        NorthLatitudeDegrees = subClip.NorthLatitudeDegrees,
        EastLongitudeDegrees = subClip.EastLongitudeDegrees,
        StartingAltitudeSi = subClip.StartingAltitudeSi,
        MaxSpeedSi = EnsureNotNaN(subClip.MaxSpeed.SIValue),
        MaxAbsLatAccelSi = EnsureNotNaN(subClip.MaxAbsLateralAccel.SIValue),
        ProportionTimeOnBrakesSi = EnsureNotNaN(subClip.ProportionTimeOnBrake.SIValue),
        ProportionTimeOnThrottleSi = EnsureNotNaN(subClip.ProportionTimeOnThrottle.SIValue),
        Duration = subClip.Duration,
        IsFullLap = subClip.IsFullLap
      };

      QualefenLiveUploadClipResult result = null;
      bool handled = false;
      try
      {
        result = await Accounts.QualefenLive.UploadClipAsync(clip, m_cancellationSource.Token);
      }
      catch (TaskCanceledException)
      {
        Debug.WriteLine("Upload of clip to QualefenLive was cancelled");
        handled = true;
      }
      catch (Exception ex)
      {
        ShowError(ex.Message, Resources.ErrorCaption_QualefenLiveUploadFailed);
        handled = true;
      }

      // On success the returned URL is stored on the clip, which enables NavigateToClipCommand.
      // Otherwise the same three error paths as the YouTube step apply: the service's message, an
      // exception's message, or the generic text unless cancelled.
      if (result != null)
      {
        if (result.Success)
        {
          subClip.QualefenLiveUrl = result.QualefenLiveUrl;
          NavigateToClipCommand.RaiseCanExecuteChanged();
          success = true;
        }
        else
        {
          ShowError(result.Message, Resources.ErrorCaption_QualefenLiveUploadFailed);
        }
      }
      else if (!handled)
      {
        ShowError(Resources.ErrorMessage_QualefenLiveUploadFailed, Resources.ErrorCaption_QualefenLiveUploadFailed);
      }

      return success;
    }

    bool CanExecuteUploadClipCommand()
    {
      // Upload is possible only from the open preview with a clip present and both accounts logged
      // in.
      return IsLoggedIn && !ShowProgressDialog && ShowPreviewDialog && (GeneratedClip != null);
    }
    #endregion

    #region NavigateToClipCommand

    public DelegateCommand NavigateToClipCommand { get; private set; }

    void ExecuteNavigateToClipCommand()
    {
      // The URL is set only after a successful upload; the check keeps an empty one from reaching
      // the shell.
      if (CanExecuteNavigateToClipCommand())
      {
        Process.Start(GeneratedClip.QualefenLiveUrl);
      }
    }

    bool CanExecuteNavigateToClipCommand()
    {
      return ((GeneratedClip != null) && !string.IsNullOrEmpty(GeneratedClip.QualefenLiveUrl));
    }

    #endregion

    #region CancelCommand

    public DelegateCommand CancelCommand { get; private set; }

    void ExecuteCancelCommand()
    {
      if (CanExecuteCancelCommand())
      {
        m_cancellationSource.Cancel();  // the command throws a TaskCanceledException that is handled by the method awaiting the task. The progress dialog is hidden by that method.
      }
    }

    bool CanExecuteCancelCommand()
    {
      // Both conditions hold only between ShowProgress and HideProgress.
      return ShowProgressDialog && (m_cancellationSource != null);
    }
    #endregion

    #region CloseCommand

    public DelegateCommand CloseCommand { get; private set; }

    void ExecuteCloseCommand()
    {
      // Resets every dialog flag, whichever is showing. The cancellation source is not touched, so
      // a running operation keeps going and clears its own progress state when it finishes.
      if (CanExecuteCloseCommand())
      {
        ShowErrorDialog = false;
        ShowProgressDialog = false;
        ShowPreviewDialog = false;
        ShowSuccessDialog = false;
      }
    }

    bool CanExecuteCloseCommand()
    {
      // Always enabled, so any dialog can be dismissed.
      return true;
    }
    #endregion
    #endregion
  }
}
