using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.AerialMap.Models;
using Task = DordaVio.DataAnalysis.Task;

namespace DordaVio.Toolbox.Displays.AerialMap
{
    #region MapModelSource

    /// <summary>
    /// Provides the map models for a task.
    /// </summary>
    /// <remarks>
    /// Map model sources are obtained via the static <see cref="Get(Task,IDistanceMode)"/> method, which caches the most
    /// recent map model source for each distance mode and reuses it for the same task. Each call to <see cref="Get(Task,IDistanceMode)"/>
    /// must be balanced by a call to <see cref="Release"/> to ensure it is properly released.
    /// </remarks>
    public sealed class MapModelSource : NotificationObject, IDisposable
    {
        /// <summary>
        /// Gets the instance for the specified task and distance mode.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="distanceMode"></param>
        /// <returns></returns>
        public static MapModelSource Get(Task task,
                                         IDistanceMode distanceMode)
        {
            // The cache is keyed by distance mode; a cached instance is reused only when it was
            // built for the same task, otherwise a new instance replaces it in the cache.
            MapModelSource instance;

            if (s_instances.TryGetValue(distanceMode, out instance) && instance.m_task == task)
            {
                // Each hit adds one reference, to be given back by exactly one Release.
                instance.m_refCount++;
            }
            else
            {
                instance = new MapModelSource(task, distanceMode);
                s_instances[distanceMode] = instance;
            }

            return instance;
        }

        /// <summary>
        /// Releases a reference to this instance.
        /// </summary>
        public void Release()
        {
            // The instance leaves the cache and is disposed only when the count reaches exactly
            // zero. A later Get for the same mode then builds a fresh one.
            m_refCount--;
            if (m_refCount == 0)
            {
                MapModelSource cached;
                if (s_instances.TryGetValue(m_distanceMode, out cached) && cached == this)
                {
                    s_instances.Remove(m_distanceMode);
                }
                Dispose();
            }
        }
        /// <summary>
        /// Starts at one because construction happens inside the Get that takes the first
        /// reference.
        /// </summary>
        private int m_refCount = 1;
        /// <summary>
        /// Shared by all tasks; lookup uses the distance mode's own equality and hash code.
        /// </summary>
        private static Dictionary<IDistanceMode, MapModelSource> s_instances = new Dictionary<IDistanceMode, MapModelSource>();
        
        private MapModelSource(Task task,
                               IDistanceMode distanceMode)
        {
            // Created before UpdateMaps runs at the end of the constructor, which reads and fills
            // it.
            Maps = new ObservableCollection<IMapModel>();

            // Subscribe to task events, some of which are for adding/removing map models to the model source.
            m_task = task;
            m_task.Terminating += m_task_Terminating;
            m_task.ActiveDataSelectionChanged += m_task_ActiveDataSelectionChanged;
            m_task.DataSelectionsChanged += m_task_DataSelectionsChanged;
            m_task.DatumChanged += m_task_DatumChanged;

            // Subscribe to ADM events, used to release the track map source (technically  this is uneeded at the moment as the ADM
            // can only terminate when all tasks are terminated, but it's safer to leave it here)
            m_adm = task.ADM;
            m_adm.Terminating += m_adm_Terminating;
            // Taken before UpdateMaps because every map model is built with this track map source;
            // UnhookAdm releases it.
            m_trackMapSource = TrackMapSource.Get(m_adm);

            // Also set before UpdateMaps, which passes it to each new map; Release uses it as the
            // cache key.
            m_distanceMode = distanceMode;
            
            // Initially populate the map models based on the existing data selections.
            UpdateMaps();
        }

        #region Disposal

        /// <summary>
        /// Finalization does no cleanup. Task and ADM events are unhooked only through Dispose,
        /// Release, or termination of the task or ADM.
        /// </summary>
        ~MapModelSource()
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
            if (disposing)
            {
                // UnhookTask can run more than once, e.g. on termination and then on the last
                // Release. Every step checks or clears its own state, so a repeat does nothing.
                UnhookTask();
            }
        }

        #endregion

        /// <summary>
        /// Collection of available maps.
        /// </summary>
        public ObservableCollection<IMapModel> Maps { get; private set; }

        /// <summary>
        /// The map associated with the currently active data selection.
        /// </summary>
        public IMapModel ActiveMap
        {
            get { return m_activeMap; }

            private set
            {
                if (value != m_activeMap)
                {
                    m_activeMap = value;
                    OnActiveMapChanged();
                }
            }
        }
        private IMapModel m_activeMap;

        /// <summary>
        /// Occurs when the <see cref="ActiveMap"/> changes.
        /// </summary>
        public event EventHandler ActiveMapChanged;

        /// <summary>
        /// Raises the <see cref="ActiveMapChanged"/> event.
        /// </summary>
        private void OnActiveMapChanged()
        {
            if (ActiveMapChanged != null)
            {
                ActiveMapChanged(this, EventArgs.Empty);
            }
            RaisePropertyChanged(() => ActiveMap);
        }

        /// <summary>
        /// The map associated with the datum data selection.
        /// </summary>
        public IMapModel DatumMap
        {
            get { return m_datumMap; }

            private set
            {
                if (value != m_datumMap)
                {
                    m_datumMap = value;
                    OnDatumMapChanged();
                }
            }
        }
        private IMapModel m_datumMap;

        /// <summary>
        /// Occurs when the <see cref="DatumMap"/> changes.
        /// </summary>
        public event EventHandler DatumMapChanged;

        /// <summary>
        /// Raises the <see cref="DatumMapChanged"/> event.
        /// </summary>
        private void OnDatumMapChanged()
        {
            if (DatumMapChanged != null)
            {
                DatumMapChanged(this, EventArgs.Empty);
            }
            RaisePropertyChanged(() => DatumMap);
        }

        /// <summary>
        /// The task.
        /// </summary>
        public Task Task
        {
            get { return m_task; }
        }

        /// <summary>
        /// The active data selection.
        /// </summary>
        public DataSelection ActiveDataSelection
        {
            get
            {
                return m_task != null ? m_task.ActiveDataSelection : null;
            }
        }

        /// <summary>
        /// The data selection associated with the datum map.
        /// </summary>
        public DataSelection DatumDataSelection
        {
            get
            {
                // DatumIndex is read only when there is at least one data selection, and must
                // index into them.
                return m_task != null && m_task.DataSelections.Any() ? m_task.DataSelections[m_task.DatumIndex] : null;
            }
        }

        #region Task event handlers

        private void m_task_Terminating(object sender,
                                        EventArgs e)
        {
            // Termination unhooks and disposes the maps but leaves this instance in the cache
            // until its references are released.
            UnhookTask();
        }

        /// <summary>
        /// Deinitializes the map model source.
        /// </summary>
        private void UnhookTask()
        {
            UnhookAdm();

            // Iterates a snapshot because RemoveMap changes Maps, and changing a collection while
            // enumerating it throws.
            foreach (var map in Maps.ToList())
            {
                RemoveMap(map);
            }

            if (m_task != null)
            {
                m_task.Terminating -= m_task_Terminating;
                m_task.ActiveDataSelectionChanged -= m_task_ActiveDataSelectionChanged;
                m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
                m_task.DatumChanged -= m_task_DatumChanged;
                // Null marks the source as unhooked; ActiveDataSelection and DatumDataSelection
                // then return null.
                m_task = null;
            }
        }

        private void m_task_ActiveDataSelectionChanged(object sender,
                                                       EventArgs e)
        {
            UpdateMaps();
            // Raised after UpdateMaps so listeners already see the new ActiveMap.
            RaisePropertyChanged(() => ActiveDataSelection);
        }

        private void m_task_DataSelectionsChanged(object sender,
                                                  EventArgs e)
        {
            UpdateMaps();
        }

        private void m_task_DatumChanged(object sender,
                                         EventArgs e)
        {
            UpdateMaps();
            RaisePropertyChanged(() => DatumDataSelection);
        }
        #endregion
        
        #region Adm event handlers
        private void m_adm_Terminating(object sender,
                                       EventArgs e)
        {
            UnhookTask();
        }

        /// <summary>
        /// Deinitializes the reference to the ADM, if used.
        /// </summary>
        private void UnhookAdm()
        {
            // Release previously used track map sources
            if (m_trackMapSource != null)
            {
                m_trackMapSource.Release();
                // Cleared so a repeated unhook does not release the track map source twice.
                m_trackMapSource = null;
            }

            if (m_adm != null)
            {
                m_adm.Terminating -= m_adm_Terminating;
                m_adm = null;
            }
        }
        #endregion

        /// <summary>
        /// Updates the <see cref="Maps"/> in response to a change in the task/data selections.
        /// </summary>
        private void UpdateMaps()
        {
            IMapModel map;

            // Remove maps which don't have an associated data selection (or are null map models)
            foreach (var map1 in Maps
                .Where(m => !m_task.DataSelections.Contains(m.DataSelection))
                .ToList())
            {
                // Maps whose data selection has left the task are disposed first, so later steps
                // only see current selections.
                RemoveMap(map1);
            }

            // If the datum map has not been displayed, or the data selection is not the expected datum, remove the map and
            // recreate it below.
            map = DatumMap;
            // A datum map whose data selection is no longer the datum is dropped. That selection
            // then gets a CurrentMapModel in the creation step below.
            if (map != null && map.DataSelection != DatumDataSelection)
            {
                RemoveMap(map);
            }

            // If there's another map for the same data selection, then it must be a regular map.
            map = Maps.SingleOrDefault(m => m.DataSelection == DatumDataSelection);
            // SingleOrDefault relies on at most one map per data selection. A CurrentMapModel for
            // the new datum is dropped so it is rebuilt as a DatumMapModel.
            if (map != null && !(map is DatumMapModel))
            {
                RemoveMap(map);
            }

            // Create new maps for the data selections which don't have associated map models
            foreach (var ds in m_task.DataSelections
                .Where(ds => !Maps.Any(m => m.DataSelection == ds)))
            {
                // Only the datum selection gets a DatumMapModel; all others get a CurrentMapModel.
                IMapModel mapModel = (ds != DatumDataSelection) ? (IMapModel)new CurrentMapModel(ds, m_distanceMode, this, m_trackMapSource) : (IMapModel)new DatumMapModel(ds, m_distanceMode, this, m_trackMapSource);
                // Appended at the end; SortMaps restores the required order afterwards.
                AddMap(mapModel);
            }

            // Identify the active map model
            ActiveMap = Maps.SingleOrDefault(m => m.DataSelection == ActiveDataSelection);
            DatumMap = Maps.SingleOrDefault(m => m.DataSelection == DatumDataSelection);

            // Re-sort the maps so that the active map is on top (currently the only thing this affects is the marker/location
            // line - it is undesirable for them to appear below an inactive map)
            SortMaps();
        }

        /// <summary>
        /// Adds a map to this model source.
        /// </summary>
        /// <param name="map"></param>
        private void AddMap(IMapModel map)
        {
            Maps.Add(map);
        }

        /// <summary>
        /// Removes a map from this model source.
        /// </summary>
        /// <param name="map"></param>
        private void RemoveMap(IMapModel map)
        {
            // The map is removed and unassigned from ActiveMap and DatumMap, raising their events,
            // before it is disposed. Collection and property handlers therefore run while it is
            // still undisposed.
            Maps.Remove(map);

            if (map == ActiveMap)
            {
                ActiveMap = null;
            }

            if (map == m_datumMap)
            {
                DatumMap = null;
            }

            map.Dispose();
        }

        /// <summary>
        /// Ensures that <see cref="Maps"/> is sorted in order of whether they're active or not, then by data selection.
        /// </summary>
        /// <remarks>
        /// The currently active map is desired to appear above the other maps (i.e. last in the <see cref="Maps"/> collection).
        /// Because <see cref="IMapModel.Selected"/> is not in use for the displays that use the map model source, we do
        /// something similar instead by using <see cref="ActiveMap"/> to identify the active map, and ensuring it appears last in
        /// the collection. This sorting also places all map models in data selection collection order.
        /// </remarks>
        private void SortMaps()
        {
            // Non-active maps fill positions from zero in data-selection order, and the active map
            // is moved last. Example: selections A, B, C with B active give [A, C, B]; with no
            // active map they give [A, B, C].
            int insertIndex = 0;

            // This enumeration is in correct order to sort by data selection (avoids having to use arbitrary indexes in
            // m_task.DataSelections while enumerating this.Maps).
            foreach (var dataSelection in m_task.DataSelections)
            {
                // Single requires exactly one map per data selection, which UpdateMaps establishes
                // before calling this.
                var map = Maps.Single(m => m.DataSelection == dataSelection);
                var index = Maps.IndexOf(map);
                if (map == m_activeMap)
                {
                    // Special move to ensure the active map is always last.
                    if (index != Maps.Count - 1)
                    {
                        Maps.Move(index, Maps.Count - 1);
                    }
                }
                else
                {
                    // Move the map to the next insert index if not already there
                    if (index != insertIndex)
                    {
                        Maps.Move(index, insertIndex);
                    }

                    // Increment the insert index (for either position)
                    insertIndex++;
                }
            }
        }

        private TrackMapSource m_trackMapSource;
        private IDistanceMode m_distanceMode;
        private ADM m_adm;
        private Task m_task;
    }
    #endregion
}
