/*
 * Wraps the current and datum data selections of a comparison task source and re-raises their
 * outing and property changes as its own events. Outings are loaded from a file and handed out by
 * publishing them on an event-aggregator event chosen by a type parameter, and clearing publishes
 * null on the matching event. Subscriptions are removed per selection when that selection raises
 * Terminating, and for both selections on Dispose. After Dispose the task source reference is
 * null, so the outing properties must not be read any more.
 */
using System;

using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Infrastructure.Events;
using Qualefen.UI;

using DordaVio.DataAnalysis;

using Microsoft.Practices.Prism.Events;

namespace Qualefen.Toolbox.Models
{
  public class OpenOutingsModel
    : IDisposable
  {
    #region Public constructor

    /// <summary>
    /// Subscribes to three events on each of the two selections, reading each selection's
    /// OutingProperties at this point; a null task source or selection throws here.
    /// </summary>
    public OpenOutingsModel(IComparisonTaskSource taskSource, OutingFactory outingFactory, IEventAggregator eventAggregator)
    {
      m_taskSource = taskSource;
      m_taskSource.CurrentDataSelection.OutingChanged += CurrentDataSelection_OutingChanged;
      m_taskSource.CurrentDataSelection.OutingProperties.PropertiesChanged += CurrentOutingProperties_PropertiesChanged;
      m_taskSource.CurrentDataSelection.Terminating += CurrentDataSelection_Terminating;
      m_taskSource.DatumDataSelection.OutingChanged += DatumDataSelection_OutingChanged;
      m_taskSource.DatumDataSelection.OutingProperties.PropertiesChanged += DatumOutingProperties_PropertiesChanged;
      m_taskSource.DatumDataSelection.Terminating += DatumDataSelection_Terminating;
      m_outingFactory = outingFactory;
      m_eventAggregator = eventAggregator;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Success covers a published outing, InvalidFileType rejects a file by extension, and
    /// NoCarData rejects an .mp4 that fails validation.
    /// </summary>
    public enum LoadOutingResult { Success, InvalidFileType, NoCarData };

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Unsubscribes from whichever selection objects the task source exposes at this moment, then
    /// drops the references; the factory reference is kept.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (m_taskSource != null)
        {
          CleanUpCurrentDataSelection(m_taskSource.CurrentDataSelection);
          CleanUpDatumDataSelection(m_taskSource.DatumDataSelection);
        }

        m_taskSource = null;
        m_eventAggregator = null;
      }
    }

    #endregion

    #region Public Properties & Events

    public Outing DatumOuting
    {
      get
      {
        return m_taskSource.DatumDataSelection.Outing;
      }
    }

    public event EventHandler DatumOutingPropertiesChanged;

    public bool HaveDatumOuting
    {
      get
      {
        return m_taskSource.DatumDataSelection.Outing != null;
      }
    }

    public event EventHandler HaveDatumOutingChanged;

    public Outing CurrentOuting
    {
      get
      {
        return m_taskSource.CurrentDataSelection.Outing;
      }
    }

    public event EventHandler CurrentOutingPropertiesChanged;

    public event EventHandler<OutingPropertiesChangedEventArgsBase> OutingPropertiesChanged;

    public bool HaveCurrentOuting
    {
      get
      {
        return m_taskSource.CurrentDataSelection.Outing != null;
      }
    }

    public event EventHandler HaveCurrentOutingChanged;

    #endregion

    #region Internal & Private Methods

    /// <summary>
    /// Throws for a null or empty name without a parameter name. For example "notes.txt" gives
    /// InvalidFileType, a "clip.mp4" that fails PdrFileValidator gives NoCarData, and a "track.pds"
    /// skips validation and goes straight to the factory.
    /// </summary>
    public LoadOutingResult LoadOuting<TOutingSelectedEvent>(string fileName)
      where TOutingSelectedEvent : CompositePresentationEvent<Outing>, new()
    {
      if (string.IsNullOrEmpty(fileName))
      {
        throw new ArgumentNullException();
      }

      if (!fileName.HasExtension(Mp4, Pds))
      {
        return LoadOutingResult.InvalidFileType;
      }

      if (fileName.HasExtension(Mp4) && !PdrFileValidator.IsValid(fileName))
      {
        return LoadOutingResult.NoCarData;
      }

      // Even if the factory returns null, null is published and Success is returned.
      var selected = m_outingFactory.GetOuting(fileName);
      try
      {
        TOutingSelectedEvent evt = m_eventAggregator.GetEvent<TOutingSelectedEvent>();
        evt.Publish(selected);
      }
      finally
      {
        // The outing is disposed once Publish returns or throws, so subscribers that need data
        // from it must take that data during the publish call.
        if (selected != null)
        {
          selected.Dispose();
        }
      }

      return LoadOutingResult.Success;
    }

    /// <summary>
    /// Publishing null on the datum event is the clear signal; callers subscribed to that event
    /// receive no outing.
    /// </summary>
    public void ClearDatumOuting()
    {
      var evt = m_eventAggregator.GetEvent<DatumOutingSelectedEvent>();
      evt.Publish(null);
    }

    public void ClearCurrentOuting()
    {
      var evt = m_eventAggregator.GetEvent<CurrentOutingSelectedEvent>();
      evt.Publish(null);
    }

    private const string Mp4 = ".mp4";
    private const string Pds = ".pds";

    private IComparisonTaskSource m_taskSource;
    private IEventAggregator m_eventAggregator;
    private readonly OutingFactory m_outingFactory;

    private void CleanUpCurrentDataSelection(DataSelection dataSelection)
    {
      if (dataSelection != null)
      {
        dataSelection.OutingChanged -= CurrentDataSelection_OutingChanged;
        dataSelection.OutingProperties.PropertiesChanged -= CurrentOutingProperties_PropertiesChanged;
        dataSelection.Terminating -= CurrentDataSelection_Terminating;
      }
    }

    private void CleanUpDatumDataSelection(DataSelection dataSelection)
    {
      if (dataSelection != null)
      {
        dataSelection.OutingChanged -= DatumDataSelection_OutingChanged;
        dataSelection.OutingProperties.PropertiesChanged -= DatumOutingProperties_PropertiesChanged;
        dataSelection.Terminating -= DatumDataSelection_Terminating;
      }
    }

    /// <summary>
    /// A sender that is not a DataSelection becomes null through the as cast, and the cleanup then
    /// does nothing.
    /// </summary>
    private void DatumDataSelection_Terminating(object sender, EventArgs e)
    {
      CleanUpDatumDataSelection(sender as DataSelection);
    }

    private void CurrentDataSelection_Terminating(object sender, EventArgs e)
    {
      CleanUpCurrentDataSelection(sender as DataSelection);
    }

    /// <summary>
    /// Raised on every outing change, not only when the outing switches between null and non-null.
    /// </summary>
    private void DatumDataSelection_OutingChanged(object sender, EventArgs e)
    {
      OnHaveDatumOutingChanged(EventArgs.Empty);
    }

    private void CurrentDataSelection_OutingChanged(object sender, EventArgs e)
    {
      OnHaveCurrentOutingChanged(EventArgs.Empty);
    }

    private void OnDatumOutingPropertiesChanged(EventArgs e)
    {
      if (DatumOutingPropertiesChanged != null)
      {
        DatumOutingPropertiesChanged(this, e);
      }
    }

    /// <summary>
    /// Changes arriving while no datum outing is selected are dropped. When an outing is selected,
    /// the general OutingPropertiesChanged is raised before the datum-specific event.
    /// </summary>
    private void DatumOutingProperties_PropertiesChanged(object sender, EventArgs e)
    {
      if (DatumOuting != null)
      {
        OnOutingPropertiesChanged<DatumOutingSelectedEvent>(DatumOuting.Properties);
        OnDatumOutingPropertiesChanged(EventArgs.Empty);
      }
    }

    private void OnHaveDatumOutingChanged(EventArgs e)
    {
      if (HaveDatumOutingChanged != null)
      {
        HaveDatumOutingChanged(this, e);
      }
    }

    private void OnCurrentOutingPropertiesChanged(EventArgs e)
    {
      if (CurrentOutingPropertiesChanged != null)
      {
        CurrentOutingPropertiesChanged(this, e);
      }
    }

    private void CurrentOutingProperties_PropertiesChanged(object sender, EventArgs e)
    {
      if (CurrentOuting != null)
      {
        OnOutingPropertiesChanged<CurrentOutingSelectedEvent>(CurrentOuting.Properties);
        OnCurrentOutingPropertiesChanged(EventArgs.Empty);
      }
    }

    /// <summary>
    /// The type argument tags the event args with the selection the change came from, so a single
    /// handler can tell datum changes from current ones.
    /// </summary>
    private void OnOutingPropertiesChanged<TOutingSelectedEvent>(OutingProperties properties)
      where TOutingSelectedEvent : CompositePresentationEvent<Outing>, new()
    {
      if (OutingPropertiesChanged != null)
      {
        OutingPropertiesChanged(this, new OutingPropertiesChangedEventArgs<TOutingSelectedEvent>(properties));
      }
    }

    private void OnHaveCurrentOutingChanged(EventArgs e)
    {
      if (HaveCurrentOutingChanged != null)
      {
        HaveCurrentOutingChanged(this, e);
      }
    }


    #endregion
  }
}
