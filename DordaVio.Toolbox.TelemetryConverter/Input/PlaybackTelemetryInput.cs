/*
 * Abstract base that simulates a live telemetry input by replaying a time range on its own STA
 * worker thread. OnStart creates the thread and blocks until the subclass's OnWorkerThreadStart
 * has run. The worker then advances a playhead from StartTime at PlaybackRate on every
 * UpdateIntervalMilliseconds tick and hands each new window to OnPlayback. Two manual-reset events
 * control the loop: the pause event gates it for OnPause and OnResume, and the die event ends it
 * for OnStop. When playback ends by itself, the worker posts Stop, or OnStop after an error, to
 * the dispatcher that was current when the object was built.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Threading;

using DordaVio.Diagnostics;


namespace DordaVio.Toolbox.TelemetryConverter.Input
{
  public abstract class PlaybackTelemetryInput : TelemetryInput
  {
    private static readonly PropertyChangedEventArgs s_startTimeChanged  = new PropertyChangedEventArgs("StartTime");
    private static readonly PropertyChangedEventArgs s_endTimeChanged    = new PropertyChangedEventArgs("EndTime");
    private static readonly PropertyChangedEventArgs s_positionChanged   = new PropertyChangedEventArgs("Time");
    private static readonly PropertyChangedEventArgs s_iterationChanged  = new PropertyChangedEventArgs("Iteration");
    private static readonly PropertyChangedEventArgs s_lapNumberChanged  = new PropertyChangedEventArgs("LapNumber");

    // Source-dependent settings. Concrete types must implement this.
    protected abstract PlaybackTelemetryInputSettings PlaybackSettings { get; }


    protected PlaybackTelemetryInput(string source) : base(source)
    {
      m_source = source;
    }


    protected override void Dispose(bool disposing)
    {
      if (disposing)
        m_dieEvent.Dispose();

      base.Dispose(disposing);
    }


    /// <summary>
    /// Together with EndTime this bounds the playhead. The worker reads both, and Duration, on
    /// every tick, so a change made during playback takes effect at the next update.
    /// </summary>
    public long StartTime
    {
      get { return m_startTime; }
      set
      {
        if (value != m_startTime)
        {
          m_startTime = value;
          OnPropertyChanged(s_startTimeChanged);
        }
      }
    }
    private long m_startTime;


    public long EndTime
    {
      get { return m_endTime; }
      set
      {
        if (value != m_endTime)
        {
          m_endTime = value;
          OnPropertyChanged(s_endTimeChanged);
        }
      }
    }
    private long m_endTime;

    public long Duration => EndTime - StartTime;


    
    public ObservableCollection<ILapMarker> LapMarkers { get; } = new ObservableCollection<ILapMarker>();

    /// <summary>
    /// Gets the current playback position.
    /// </summary>
    public long Time
    {
      get { return m_time; }
      protected set
      {
        if (value != m_time)
        {
          m_time = value;
          OnPropertyChanged(s_positionChanged);
        }
      }
    }
    private long m_time;


    /// <summary>
    /// Keeps track of playback restarts due to looping.
    /// </summary>
    public int Iteration
    {
      get { return m_iteration; }
      protected set
      {
        if (value != m_iteration)
        {
          m_iteration = value;
          OnIterationChanged();
        }
      }
    }
    /// <summary>
    /// Starts at 1. The worker resets it to 1 on each start and adds one per wrap-around.
    /// </summary>
    private int m_iteration = 1;

    protected virtual void OnIterationChanged()
    {
      OnPropertyChanged(s_iterationChanged);
    }
 
    /// <summary>
    /// Accepts the next lap number from the simulated input stream.
    /// </summary>
    public int LapNumber
    {
      get { return m_lapNumber; }
      protected set
      {
        if (value != m_lapNumber)
        {
          m_lapNumber = value;
          OnPropertyChanged(s_lapNumberChanged);
        }
      }
    }
    private int m_lapNumber;

    protected virtual void OnLapNumberChanged()
    {
      OnPropertyChanged(s_lapNumberChanged);
    }

    /// <summary>
    /// Worker thread initialization.
    /// </summary>
    protected abstract bool OnWorkerThreadStart();


    /// <summary>
    /// Worker thread finalization.
    /// </summary>
    protected abstract void OnWorkerThreadStop();

    /// <summary>
    /// Performs playback in case of a fixed period.
    /// </summary>
    protected abstract void OnPlayback(long from, long to, long outputTimeOffset);


    protected override void OnWrite(BinaryWriter writer)
    {
      writer.Write(s_currentVersion);
    }


    /// <summary>
    /// Any stored version up to s_currentVersion is accepted; a newer one throws.
    /// </summary>
    protected override void OnRead(BinaryReader reader)
    {
      if (reader.ReadUInt32() > s_currentVersion)
        throw new PersistenceVersionTooNewException();
    }


    /// <summary>
    /// The worker sets m_runningEvent once its start callback has returned or thrown, so this wait
    /// always ends. Success is judged by State alone, and on Error OnStop joins the thread.
    /// </summary>
    protected override bool OnStart()
    {
      m_thread = new Thread(ThreadProc);
      m_thread.Name = m_source;
      m_thread.SetApartmentState(ApartmentState.STA); // IMPORTANT: need this for COM
      m_runningEvent.Reset();
      m_thread.Start();

      m_runningEvent.WaitOne();

      var success = State != TelemetryInputState.Error;
      if (!success)
        OnStop();

      return success;
    }


    protected override void OnPause()
    {
      // Closing the event blocks the worker at the end of its current tick. m_wasPaused tells it
      // to ignore the wall-clock gap when it resumes.
      m_pauseEvent.Reset();
      m_wasPaused = true;
    }


    protected override void OnResume()
    {
      m_pauseEvent.Set();
    }

    /// <summary>
    /// Tells the worker thread to shut down.
    /// </summary>
    protected override void OnStop()
    {
      Log.Add(Severity.Debug, m_source, "Stopping...");

      // The die event is set before the pause event is released. A paused worker then wakes, finds
      // the die signal at its next loop wait, and exits, so Join returns.
      if (m_thread != null)
      {
        m_dieEvent.Set();
        m_pauseEvent.Set();
        m_thread.Join();
        m_thread = null;
      }

      // Returns the events to their initial states so a later OnStart begins with an unpaused
      // worker that is not told to die.
      m_dieEvent.Reset();
      m_pauseEvent.Set();
      m_wasPaused = false;

      Log.Add(Severity.Debug, m_source, "Stopped");
    }


    private void ThreadProc()
    {
      Log.Add(Severity.Debug, m_source, "Worker thread initializing...");

      var success = false;
      try
      {
        success = OnWorkerThreadStart();
      }
      catch (Exception ex)
      {
        // A start callback that throws fails the start instead of ending the process.
        SetErrorState(ex.Message);
      }
      finally
      {
        // Set in finally so OnStart's wait returns whether the callback succeeded, returned false
        // or threw.
        m_runningEvent.Set();
      }

      if (success)
      {
        Log.Add(Severity.Debug, m_source, "Worker thread started");

        // Acumulates the playback time.
        long outputTime = 0;

        // Holds the output offset used on the previous tick; it is passed with the closing window
        // when a loop wraps.
        long lastPlayheadFrom = 0;
        var now = DateTime.Now;
        // Resets the playback state, so each start replays from StartTime at lap 0 and iteration
        // 1.
        Time = StartTime;
        LastUpdate = now;
        LapNumber = 0;
        Iteration = 1;

        long thisPlayheadFrom = StartTime;
        // The die-event wait doubles as the tick timer. It times out after
        // UpdateIntervalMilliseconds and returns true only once OnStop signals, which ends the
        // loop.
        while (!m_dieEvent.WaitOne(PlaybackSettings.UpdateIntervalMilliseconds))
        {
          now = DateTime.Now;
          // Measured in DateTime ticks, so after scaling by PlaybackRate the playhead moves in
          // those units.
          var elapsed = (now - LastUpdate.Value).Ticks;
          if (m_wasPaused)
          {
            m_wasPaused = false;
            // After a pause, the real gap would make the playhead jump, so the tick counts as a
            // single update interval instead.
            elapsed = TimeSpan.FromMilliseconds(PlaybackSettings.UpdateIntervalMilliseconds).Ticks;
          }

          // Evaluate playhead position from playback speed and duration.
          outputTime += (long)(elapsed * PlaybackSettings.PlaybackRate);

          // We need to notify client of where we were (for visualization)
          var outputTimeOffset = lastPlayheadFrom;

          long thisPlayhead;
          if (PlaybackSettings.Loop)
          {
            // Upon looping, start again at fixed time in MF so that we know where we are in the output video.
            thisPlayhead = StartTime + outputTime % Duration;

            if (thisPlayhead < thisPlayheadFrom)
            {
              OnPlayback(thisPlayheadFrom, EndTime, outputTimeOffset);
              Log.Add(Severity.Debug, m_source, "Looping");
              thisPlayheadFrom = StartTime - 1;
              Iteration++;
            }

            // Start of the current iteration in output time, always a multiple of Duration; with
            // outputTime 4200 and Duration 4000 this is 4000.
            outputTimeOffset = outputTime / Duration * Duration;
          }
          else
            thisPlayhead = StartTime + outputTime;

          // Without looping, outputTimeOffset stays 0 because lastPlayheadFrom starts at 0 and is
          // only ever set to it.
          OnPlayback(thisPlayheadFrom, thisPlayhead, outputTimeOffset);

          Time = thisPlayhead;

          thisPlayheadFrom = thisPlayhead;
          lastPlayheadFrom = outputTimeOffset;
          LastUpdate = now;

          // Only non-looping playback finishes by itself; a looping one runs until OnStop.
          if (!PlaybackSettings.Loop && Time >= EndTime)
          {
            Log.Add(Severity.Debug, m_source, "Playback has finished");
            break;
          }

          // Blocks here while paused; OnStop releases it so the loop can see the die signal.
          m_pauseEvent.WaitOne();
        }

        Log.Add(Severity.Debug, m_source, "Stopping worker thread...");
        OnWorkerThreadStop();
      }
      else if (State != TelemetryInputState.Error)
        Log.Add(Severity.Error, m_source, "Worker thread failed to initialize");


      // Stopping means Stop is already in progress, so nothing is posted. Otherwise the stop
      // request goes to the dispatcher thread rather than running on this worker.
      if (State != TelemetryInputState.Stopping)
      {
        // Ask the user interface thread to stop normally.
        if (State != TelemetryInputState.Error)
          m_dispatcher.BeginInvoke((Action)Stop);
        else
          m_dispatcher.BeginInvoke((Action)OnStop);
      }

      Log.Add(Severity.Debug, m_source, "Worker thread stopped");
    }

    private readonly string m_source;
    private const uint s_currentVersion = 1;
    private Thread m_thread;
    private readonly ManualResetEvent m_dieEvent = new ManualResetEvent(false);
    private readonly ManualResetEvent m_runningEvent = new ManualResetEvent(false);
    private readonly ManualResetEvent m_pauseEvent = new ManualResetEvent(true);
    /// <summary>
    /// Captured on the thread that constructs the object; the worker posts its stop requests there.
    /// </summary>
    private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;
    private bool m_wasPaused;
  }
}
