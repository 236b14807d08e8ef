/*
 * Wraps a native toolbox task COM object as a DataAnalysis.Task. Each property read becomes a
 * native get call, and most writes become a single Configure call whose flags pick which setting
 * applies. Indexes are one-based on the native side and zero-based on the managed side, so most
 * getters subtract one and setters add one. Child wrappers (ADM, data selections, region finders,
 * playback, extensions, zoom stack) are created on first access, cached, and disposed with this
 * object. Base-class event handlers drive a connection count: the first handler connects to the
 * task's native notifications, the last disconnects, and each incoming notification is forwarded
 * to the matching managed event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Threading;

using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// Implements both native notification interfaces itself, so this same object is the sink that
    /// Subscribe registers with the native task through NotificationHelper.
    /// </summary>
    sealed internal class TbxTask: DataAnalysis.Task,
                                   ITbxTaskNotifications7,
                                   ITbxTaskExtensionFactoryNotifications
    {
        /// <summary>
        /// The direct cast queries the passed object for ITbxTask7 and throws InvalidCastException
        /// when that interface is not available, so only tasks that support it can be wrapped.
        /// </summary>
        internal TbxTask(ITbxTask task)
        {
            m_nativeTask = (ITbxTask7) task;
        }

        /// <summary>
        /// Runs from Dispose() with disposing true and from the finalizer with false. Cached child
        /// wrappers are disposed only in the first case, but the native task reference is released
        /// in both. Nulling each field makes a repeated call do nothing, and afterwards the members
        /// fall back to their defaults because they all check the native task first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (m_adm != null)
                {
                    m_adm.Dispose();
                    m_adm = null;
                }

                if (m_dataSelections != null)
                {
                    m_dataSelections.Dispose();
                    m_dataSelections = null;
                }

                if (m_timeRegionFinders != null)
                {
                    // Balances the Subscribe call that the RegionFinders getter made when it
                    // created this wrapper; without it the connection count could not return to
                    // zero.
                    Unsubscribe();
                    m_timeRegionFinders.Dispose();
                    m_timeRegionFinders = null;
                }

                if (m_playbackController != null)
                {
                    m_playbackController.Dispose();
                    m_playbackController = null;
                }

                if (m_taskExtensions != null)
                {
                    m_taskExtensions.Dispose();
                    m_taskExtensions = null;
                }

                if (m_zoomStack != null)
                {
                    m_zoomStack.Dispose();
                    m_zoomStack = null;
                }
            }

            if (m_nativeTask != null)
            {
                using (new PreventReentrancy())
                {
                    // Only a runtime callable wrapper is released; a managed object implementing
                    // the native interface is left alone because IsComObject is false for it.
                    if (Marshal.IsComObject(m_nativeTask)) Marshal.ReleaseComObject(m_nativeTask);
                }

                m_nativeTask = null;
            }
        }

        /// <summary>
        /// Reached only when Dispose was never called; it releases the native task but leaves the
        /// child wrappers to their own finalization.
        /// </summary>
        ~TbxTask()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gives other wrappers in this assembly the raw native interface; it reads null once this
        /// object has been disposed.
        /// </summary>
        internal ITbxTask NativeTask
        {
            get
            {
                return m_nativeTask;
            }
        }

        public override DataAnalysis.ADM ADM
        {
            get
            {
                // Created once from the first get_ADM call that returns 0 and cached; a nonzero
                // result leaves it null, so the next read tries again.
                if (m_adm == null && m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxADM tadm = null;
                        if (m_nativeTask.get_ADM(out tadm) == 0)
                            m_adm = new TbxADM(tadm);
                    }
                }

                return m_adm;
            }
        }

        public override string Name
        {
            // Returns an empty string when no native task is held, otherwise whatever get_Name
            // writes out.
            get
            {
                string sz = string.Empty;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask.get_Name(out sz);
                    }
                }

                return sz;
            }

            set
            {
                if (m_nativeTask != null)
                {
                    // Null is sent as an empty string, so assigning null clears the name instead
                    // of failing in the native call.
                    if (value == null) value = "";

                    using (new PreventReentrancy())
                    {
                        ITbxDataSelection[] affected;
                        int[] aConfig = new int[0];
                        // Configure takes many settings in one call; tconfName selects the name
                        // argument, and the other slots get neutral values. The affected
                        // selections it hands back are not used here.
                        m_nativeTask.Configure(TConfigureFlags.tconfName,
                                    ref aConfig,
                                    0,
                                    0,
                                    value,
                                    null, 0,
                                    null,
                                    0, false,
                                    TAutoupdateAction.auAdd,
                                    out affected);
                    }
                }
            }
        }

        public override long Cursor
        {
            get
            {
                // Reads 0 when no native task is held; otherwise the time passes to and from the
                // native task unchanged.
                long nTime = 0L;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask.get_Cursor(out nTime);
                    }
                }

                return nTime;
            }

            set
            {
                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask.put_Cursor(value);
                    }
                }
            }
        }

        public override string Description
        {
            get
            {
                // Falls back to the literal empty string when no native task is held, the same
                // fallback as Name.
                string sz = "";

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask.get_Description(out sz);
                    }
                }

                return sz;
            }

            set
            {
                if (m_nativeTask != null)
                {
                    if (value == null) value = "";

                    using (new PreventReentrancy())
                    {
                        ITbxDataSelection[] affected;
                        int[] aConfig = new int[0];
                        m_nativeTask.Configure(TConfigureFlags.tconfDescription,
                                    ref aConfig,
                                    0,
                                    0,
                                    null,
                                    value,
                                    0,
                                    null,
                                    0, false,
                                    TAutoupdateAction.auAdd,
                                    out affected);
                    }
                }
            }
        }

        public override Color Color
        {
            get
            {
                uint nValue = 0;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        // The native colour is an OLE colour value. It is cast to int and
                        // converted with ColorTranslator, so the fallback 0 reads back as black.
                        m_nativeTask.get_Colour(out nValue);
                    }
                }

                return ColorTranslator.FromOle((int)nValue);
            }

            set
            {
                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxDataSelection[] affected;
                        int[] aConfig = new int[0];
                        // The colour goes out the reverse way, ToOle and then a cast to uint, in
                        // the colour slot that tconfTaskColour selects.
                        m_nativeTask.Configure(TConfigureFlags.tconfTaskColour,
                                    ref aConfig,
                                    0,
                                    0,
                                    null,
                                    null,
                                    (uint)ColorTranslator.ToOle(value),
                                    null,
                                    0, false,
                                    TAutoupdateAction.auAdd,
                                    out affected);
                    }
                }
            }
        }

        public override DataAnalysis.DataSelection ActiveDataSelection
        {
            get
            {
                // Maps the native active selection to its cached managed wrapper through the
                // DataSelections collection. Returns null when no native task is held, the native
                // call fails, or the lookup gives no wrapper.
                DataAnalysis.DataSelection ads = null;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxDataSelection tds = null;
                        if (m_nativeTask.get_ActiveDataSelection(out tds) == 0)
                        {
                            ((TbxDataSelections)DataSelections).TryGetDataSelectionForInterface(tds, out ads);
                        }
                    }
                }

                return ads;
            }

            set
            {
                // Null is rejected before any native call is made.
                if (value == null) throw new ArgumentNullException("value");

                int nThis = 0;
                int nEnd = DataSelections.Count;
                bool bFound = false;
                // Linear search with == for the given selection. Its zero-based position is sent
                // one-based, so the third selection (loop index 2) goes out as 3.
                for (nThis = 0; nThis < nEnd; nThis++)
                {
                    if (DataSelections[nThis] == value)
                    {
                        bFound = true;
                        break;
                    }
                }

                if (bFound)
                {
                    if (m_nativeTask != null)
                    {
                        using (new PreventReentrancy())
                        {
                            m_nativeTask.put_ActiveDataSelectionIndex(nThis + 1);
                        }
                    }
                }
                else
                {
                    // A selection that does not belong to this task is rejected instead of being
                    // sent to the native side.
                    throw new ArgumentOutOfRangeException("value");
                }
            }
        }

        public override DataAnalysis.DataSelections DataSelections
        {
            get
            {
                // Created from the first successful get_DataSelections and kept for the life of
                // this object; DataSelectionsChanged notifications mark this cached collection
                // dirty rather than replacing it.
                if (m_dataSelections == null && m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxDataSelections tdss = null;
                        if (m_nativeTask.get_DataSelections(out tdss) == 0)
                        {
                            m_dataSelections = new TbxDataSelections(this, tdss);
                        }
                    }
                }

                return m_dataSelections;
            }
        }

        public override int DatumIndex
        {
            get
            {
                // -1 means no datum is known, either because no native task is held or because
                // get_Datum failed; AddDataSelection relies on this value.
                int nValue = -1;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        // A native datum of 1 becomes index 0 here.
                        if (m_nativeTask.get_Datum(out nValue) == 0)
                            nValue--; // ADM -> interface is one-based
                        else
                            nValue = -1;
                    }
                }

                return nValue;
            }

            set
            {
                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxDataSelection[] affected;
                        int[] aConfig = new int[0];
                        // The index is sent one-based under tconfDatum, so 0 goes out as 1. A
                        // failing HRESULT becomes ArgumentOutOfRangeException; this is the only
                        // Configure result in this class that throws.
                        if (
                            HResults.Failed(
                                m_nativeTask.Configure(TConfigureFlags.tconfDatum,
                                    ref aConfig,
                                    0,
                                    value + 1,
                                    null,
                                    null,
                                    0,
                                    null,
                                    0, false,
                                    TAutoupdateAction.auAdd,
                                    out affected)))
                            throw new ArgumentOutOfRangeException("value");
                    }
                }
            }
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<int> SortOrder
        {
            get
            {
                int[] rgnValue = null;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        if (m_nativeTask.get_DataSelectionsSortOrder(out rgnValue) == 0)
                        {
                            // For backward compatibility we convert to a zero-based index
                            int nCount = DataSelections != null ? DataSelections.Count : 0;
                            // The conversion applies only when the native order has one entry per
                            // selection; each entry then drops by one, so [2, 1, 3] becomes [1, 0,
                            // 2].
                            if (nCount == rgnValue.Length)
                            {
                                for (int nThis = 0; nThis < rgnValue.Length; nThis ++)
                                    rgnValue[nThis]--;
                            }
                            else // Create a linear sort order
                            {
                                // On a length mismatch the native order is replaced by the
                                // identity order; with three selections the result is [0, 1, 2].
                                rgnValue = new int[nCount];
                                for (int nThis = 0; nThis < nCount; nThis ++)
                                    rgnValue[nThis] = nThis;
                            }
                        }
                    }
                }

                return new System.Collections.ObjectModel.ReadOnlyCollection<int>(rgnValue);
            }
        }

        public override bool AutoMove
        {
            get
            {
                // Reads false when no native task is held. Writes go straight to
                // put_AutoMoveEnabled rather than through Configure.
                bool bValue = false;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask.get_AutoMoveEnabled(out bValue);
                    }
                }

                return bValue;
            }

            set
            {
                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask.put_AutoMoveEnabled(value);
                    }
                }
            }
        }

        public override bool AutoUpdate
        {
            get
            {
                // Reads false when no native task is held or get_AutoupdateEnabled leaves the
                // value unset.
                bool bValue = false;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask.get_AutoupdateEnabled(out bValue);
                    }
                }

                return bValue;
            }
            set
            {
                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        // tconfAutoupdate sends the enabled flag, search location, target index
                        // and action together. So the current action is read first, and the
                        // location and target index are read back through this class's own
                        // getters. If reading the action fails, nothing is written.
                        TAutoupdateAction nValue = TAutoupdateAction.auAdd;
                        if (HResults.Succeeded(m_nativeTask.get_AutoupdateAction(out nValue)))
                        {
                            ITbxDataSelection[] affected;
                            int[] aConfig = new int[0];
                            m_nativeTask.Configure(TConfigureFlags.tconfAutoupdate,
                                        ref aConfig,
                                        0,
                                        0,
                                        null,
                                        null,
                                        0,
                                        AutoUpdateSearchLocation,
                                        AutoUpdateTargetIndex,
                                        value,
                                        nValue,
                                        out affected);
                        }
                    }
                }
            }
        }

        public override DataAnalysis.AutoUpdateAction AutoUpdateAction
        {
            get
            {
                DataAnalysis.AutoUpdateAction nValue = DataAnalysis.AutoUpdateAction.AddNew;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        TAutoupdateAction nNativeValue;
                        if (HResults.Succeeded(m_nativeTask.get_AutoupdateAction(out nNativeValue)))
                        {
                            // Native values other than auAdd and auReplace leave the AddNew
                            // default in place.
                            switch (nNativeValue)
                            {
                                case TAutoupdateAction.auAdd: nValue = DataAnalysis.AutoUpdateAction.AddNew; break;
                                case TAutoupdateAction.auReplace: nValue = DataAnalysis.AutoUpdateAction.AddReplace; break;
                            }
                        }
                    }
                }

                return nValue;
            }
            set
            {
                if (m_nativeTask != null)
                {
                    // An unlisted managed value is sent as auAdd. This setter does not read the
                    // current action because that is the value being changed; the enabled flag,
                    // location and target index are read back through the getters.
                    TAutoupdateAction nNativeValue = TAutoupdateAction.auAdd;
                    switch (value)
                    {
                        case DataAnalysis.AutoUpdateAction.AddNew: nNativeValue = TAutoupdateAction.auAdd; break;
                        case DataAnalysis.AutoUpdateAction.AddReplace: nNativeValue = TAutoupdateAction.auReplace; break;
                    }

                    using (new PreventReentrancy())
                    {
                        ITbxDataSelection[] affected;
                        int[] aConfig = new int[0];
                        m_nativeTask.Configure(TConfigureFlags.tconfAutoupdate,
                                    ref aConfig,
                                    0,
                                    0,
                                    null,
                                    null,
                                    0,
                                    AutoUpdateSearchLocation,
                                    AutoUpdateTargetIndex,
                                    AutoUpdate,
                                    nNativeValue,
                                    out affected);
                    }
                }
            }
        }

        public override string AutoUpdateSearchLocation
        {
            get
            {
                // Returns null, not an empty string, when no native task is held.
                string szValue = null;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask.get_AutoupdateSource(out szValue);
                    }
                }

                return szValue;
            }
            set
            {
                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        // Same read-back pattern as AutoUpdate: the new location goes out with the
                        // current action, target index and enabled flag, and nothing is written if
                        // the action cannot be read.
                        TAutoupdateAction nValue = TAutoupdateAction.auAdd;
                        if (HResults.Succeeded(m_nativeTask.get_AutoupdateAction(out nValue)))
                        {
                            ITbxDataSelection[] affected;
                            int[] aConfig = new int[0];
                            m_nativeTask.Configure(TConfigureFlags.tconfAutoupdate,
                                        ref aConfig,
                                        0,
                                        0,
                                        null,
                                        null,
                                        0,
                                        value,
                                        AutoUpdateTargetIndex,
                                        AutoUpdate,
                                        nValue,
                                        out affected);
                        }
                    }
                }
            }
        }

        public override int AutoUpdateTargetIndex
        {
            get
            {
                // -1 stands for no target found; it is also the result when no native task is held
                // or any native call below fails.
                int nValue = -1;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxDataSelection tdsAutoupdateTarget = null;
                        ITbxDataSelections tdsDSs = null;
                        if (
                            HResults.Succeeded(
                                m_nativeTask.get_AutoupdateTarget(out tdsAutoupdateTarget)))
                        {
                            if (HResults.Succeeded(m_nativeTask.get_DataSelections(out tdsDSs)))
                            {
                                int nCount;
                                if (HResults.Succeeded(tdsDSs.get_Count(out nCount)))
                                {
                                    // Walks the native collection with indexes 1 to nCount and
                                    // stops at the first item that equals the target, so the
                                    // result is that loop index; a target in first place reads as
                                    // 1.
                                    for (int i = 1; i <= nCount && nValue == -1; i++)
                                    {
                                        ITbxDataSelection tdsDS = null;
                                        if (HResults.Succeeded(tdsDSs.get_Item(i, out tdsDS)))
                                        {
                                            // Each item is released right after its comparison,
                                            // whether or not it matched, because the match is
                                            // already recorded in nValue.
                                            if (tdsDS == tdsAutoupdateTarget) nValue = i;
                                            if (Marshal.IsComObject(tdsDS))
                                                Marshal.ReleaseComObject(tdsDS);
                                        }
                                    }
                                }

                                // The collection and the target are released before returning, so
                                // no native reference taken here outlives the call.
                                if (Marshal.IsComObject(tdsDSs))
                                    Marshal.ReleaseComObject(tdsDSs);
                            }

                            if (tdsAutoupdateTarget != null && Marshal.IsComObject(tdsAutoupdateTarget))
                                Marshal.ReleaseComObject(tdsAutoupdateTarget);
                        }
                    }
                }

                return nValue;
            }
            set
            {
                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        TAutoupdateAction nValue = TAutoupdateAction.auAdd;
                        // The new target index is passed exactly as given, together with the
                        // current action, search location and enabled flag; nothing is written if
                        // the action cannot be read.
                        if (HResults.Succeeded(m_nativeTask.get_AutoupdateAction(out nValue)))
                        {
                            ITbxDataSelection[] affected;
                            int[] aConfig = new int[0];
                            m_nativeTask.Configure(TConfigureFlags.tconfAutoupdate,
                                        ref aConfig,
                                        0,
                                        0,
                                        null,
                                        null,
                                        0,
                                        AutoUpdateSearchLocation,
                                        value,
                                        AutoUpdate,
                                        nValue,
                                        out affected);
                        }
                    }
                }
            }
        }

        public override bool CanAddDataSelections
        {
            get
            {
                // False when no native task is held, otherwise whatever QueryAddDataSelections
                // reports.
                bool bValue = false;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask.QueryAddDataSelections(out bValue);
                    }
                }

                return bValue;
            }
        }

        public override DataAnalysis.DefaultTimeRegion DefaultTimeRegion
        {
            get
            {
                // TaskOutingArc pairs with the native trDefaultRegion in both directions. It is
                // also the result when the native call fails or returns an unlisted value.
                DataAnalysis.DefaultTimeRegion nValue = DataAnalysis.DefaultTimeRegion.TaskOutingArc;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        TDefaultTimeRegion nNativeValue;
                        if (HResults.Succeeded(m_nativeTask.get_DefaultTimeRegion(out nNativeValue)))
                        {
                            switch (nNativeValue)
                            {
                                case TDefaultTimeRegion.trUnchanged: nValue = DataAnalysis.DefaultTimeRegion.Unchanged; break;
                                case TDefaultTimeRegion.trLastRegion: nValue = DataAnalysis.DefaultTimeRegion.LastRegion; break;
                                case TDefaultTimeRegion.trDefaultRegion: nValue = DataAnalysis.DefaultTimeRegion.TaskOutingArc; break;
                                case TDefaultTimeRegion.trEntireOuting: nValue = DataAnalysis.DefaultTimeRegion.EntireOuting; break;
                            }
                        }
                    }
                }

                return nValue;
            }
            set
            {
                if (m_nativeTask != null)
                {
                    // An unlisted managed value is sent as trDefaultRegion. This setting is
                    // written with put_DefaultTimeRegion rather than Configure.
                    TDefaultTimeRegion nNativeValue = TDefaultTimeRegion.trDefaultRegion;
                    switch (value)
                    {
                        case DataAnalysis.DefaultTimeRegion.Unchanged: nNativeValue = TDefaultTimeRegion.trUnchanged; break;
                        case DataAnalysis.DefaultTimeRegion.LastRegion: nNativeValue = TDefaultTimeRegion.trLastRegion; break;
                        case DataAnalysis.DefaultTimeRegion.TaskOutingArc: nNativeValue = TDefaultTimeRegion.trDefaultRegion; break;
                        case DataAnalysis.DefaultTimeRegion.EntireOuting: nNativeValue = TDefaultTimeRegion.trEntireOuting; break;
                    }

                    using (new PreventReentrancy())
                    {
                        m_nativeTask.put_DefaultTimeRegion(nNativeValue);
                    }
                }
            }
        }

        public override int MaximumNumberOfDataSelections
        {
            get
            {
                // 0 when no native task is held.
                int nValue = 0;
                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask.QueryMaxDataSelections(out nValue);
                    }
                }

                return nValue;
            }
        }

        public override DataAnalysis.TimeRegionFinders RegionFinders
        {
            get
            {
                if (m_timeRegionFinders == null && m_nativeTask != null)
                {
                    // Built from the native task without a call of its own. Subscribe is called
                    // once here so the native notifications stay connected while this wrapper
                    // exists, which lets RegionFinderChanged keep its ActiveGuid current; Dispose
                    // makes the matching Unsubscribe call.
                    m_timeRegionFinders = new TbxTimeRegionFinders(m_nativeTask);
                    Subscribe();
                }

                return m_timeRegionFinders;
            }
        }

        public override DataAnalysis.PlaybackController PlaybackController
        {
            get
            {
                // Created once from the first successful get_PlaybackController and cached; a
                // failing call leaves it null for a later retry.
                if (m_playbackController == null && m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxPlaybackController tpc;
                        if (HResults.Succeeded(m_nativeTask.get_PlaybackController(out tpc)))
                        {
                            m_playbackController = new TbxPlaybackController(tpc);
                        }
                    }
                }

                return m_playbackController;
            }
        }

        public override bool IsComparisonTask
        {
            get
            {
                bool bValue = false;

                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask.get_IsComparisonTask(out bValue);
                    }
                }

                return bValue;
            }
            set
            {
                if (m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeTask.put_IsComparisonTask(value);
                    }
                }
            }
        }

        public override DataAnalysis.TaskExtensions Extensions
        {
            get
            {
                // Created on first read with this task as owner; ExtensionAdded and
                // ExtensionRemoved notifications update it only after it exists.
                if (m_taskExtensions == null &&
                    m_nativeTask != null)
                {
                    m_taskExtensions = new TbxTaskExtensions(this);
                }

                return m_taskExtensions;
            }
        }

        public override DataAnalysis.ZoomStack ZoomStack
        {
            get
            {
                // Created once from the first successful get_ZoomStack, with this task as owner,
                // and cached until Dispose.
                if (m_zoomStack == null && m_nativeTask != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxZoomStack tzs = null;
                        if (HResults.Succeeded(m_nativeTask.get_ZoomStack(out tzs)))
                        {
                            m_zoomStack = new TbxZoomStack(this, tzs);
                        }
                    }
                }

                return m_zoomStack;
            }
        }

        /// <summary>
        /// Asks the native task to create one selection and returns its managed wrapper. Returns
        /// null when no native task is held, Configure returns nonzero, or the lookup finds no
        /// wrapper for the new interface.
        /// </summary>
        public override DataAnalysis.DataSelection AddDataSelection()
        {
            DataAnalysis.DataSelection ads = null;

            if (m_nativeTask != null)
            {
                using (new PreventReentrancy())
                {
                    // When the task has no datum yet (DatumIndex is -1), tconfDatum is combined
                    // with tconfNew, so the same call also carries the datum setting.
                    bool bFlagDatum = DatumIndex < 0;
                    ITbxDataSelection[] affected = null;
                    // aConfig is passed as null here, while the other Configure calls in this
                    // class pass an empty array.
                    int[] aConfig = null;
                    if (m_nativeTask.Configure(TConfigureFlags.tconfNew |
                                               (bFlagDatum ? TConfigureFlags.tconfDatum : 0),
                                               ref aConfig,
                                               1,
                                               1,
                                               null,
                                               null,
                                               0,
                                               null,
                                               0,
                                               false,
                                               TAutoupdateAction.auAdd,
                                               out affected) == 0)
                    {
                        ((TbxDataSelections)DataSelections).TryGetDataSelectionForInterface(affected[0], out ads);
                    }
                    else
                    {
                        // On failure the first returned selection, if any, is released, since no
                        // wrapper takes it over.
                        if (affected != null && affected.Length > 0 && affected[0] != null &&
                            Marshal.IsComObject(affected[0]))
                            Marshal.ReleaseComObject(affected[0]);
                    }
                }
            }

            return ads;
        }

        /// <summary>
        /// Removes the selection at a zero-based index and returns whether the native Configure
        /// call succeeded; no native task means false.
        /// </summary>
        public override bool RemoveDataSelection(int nIndex)
        {
            bool bValue = false;

            if (m_nativeTask != null)
            {
                ITbxDataSelection[] affected = null;
                // The index goes out one-based, so removing index 2 sends [3].
                int[] tasks = new int[] { nIndex + 1 };
                TConfigureFlags configureFlags = TConfigureFlags.tconfRemove;
                int nTaskCount = 1;
                // If the first selection is being removed while it is active and others exist, the
                // second one is made active before the removal is sent.
                if (DataSelections[nIndex] == ActiveDataSelection &&
                    nIndex == 0 &&
                    DataSelections.Count > 1)
                    ActiveDataSelection = DataSelections[1];
                // Removing the datum adds tconfDatum. For the first selection, the count argument
                // becomes 2 when others remain and 0 when it is the last; any other datum position
                // keeps 1. For example, removing datum index 0 out of three selections sends
                // tconfRemove plus tconfDatum, tasks [1] and count 2.
                if (nIndex == DatumIndex)
                {
                    configureFlags |= TConfigureFlags.tconfDatum;
                    if (nIndex == 0)
                    {
                        if (DataSelections.Count > 1)
                        {
                            nTaskCount = 2;
                        }
                        else
                        {
                            nTaskCount = 0;
                        }
                    }
                }
                // Only Configure runs inside this scope; the reads above go through properties
                // that open their own scopes.
                using (new PreventReentrancy())
                {
                    bValue = HResults.Succeeded(m_nativeTask.Configure(configureFlags,
                                                         ref tasks,
                                                         0,
                                                         nTaskCount,
                                                         null,
                                                         null,
                                                         0,
                                                         null,
                                                         0, false,
                                                         TAutoupdateAction.auAdd,
                                                         out affected));
                }
            }

            return bValue;
        }

        /// <summary>
        /// Counts connections; only the step from 0 to 1 registers this object for both native
        /// notification interfaces, storing one cookie for each. The base class calls this once per
        /// handler added to any event, and RegionFinders calls it once as well.
        /// </summary>
        protected override void Subscribe()
        {
            if (m_nConnections == 0)
            {
                Integration.NotificationHelper.SubscribeToObject(m_nativeTask,
                                                 this,
                                                 typeof(ITbxTaskNotifications7),
                                                 ref m_nCookie);
                Integration.NotificationHelper.SubscribeToObject(m_nativeTask,
                                                                 this,
                                                                 typeof(ITbxTaskExtensionFactoryNotifications),
                                                                 ref m_nTaskExtensionFactoryCookie);
            }
            m_nConnections++;
        }

        /// <summary>
        /// Undoes one Subscribe; when the count reaches 0, both cookies are used to disconnect. The
        /// base class calls this only when a removal actually took a handler off, so removing a
        /// handler that was never added leaves the count alone.
        /// </summary>
        protected override void Unsubscribe()
        {
            m_nConnections--;
            if (m_nConnections == 0)
            {
                Integration.NotificationHelper.UnsubscribeFromObject(m_nativeTask,
                                                     ref m_nCookie);
                Integration.NotificationHelper.UnsubscribeFromObject(m_nativeTask,
                                                                     ref m_nTaskExtensionFactoryCookie);
            }
        }

        /// <summary>
        /// Each task notification below follows the same pattern. It raises the managed event only
        /// when the caller is the wrapped task, then releases the caller's runtime callable wrapper
        /// in a finally block so the reference is dropped even if a handler throws, and it always
        /// returns 0.
        /// </summary>
        uint ITbxTaskNotifications7.ActiveDataSelectionChanged(ITbxTask caller)
        {
            try
            {
                // After Dispose the native task field is null, so a late notification fails this
                // check and raises nothing.
                if (caller == m_nativeTask)
                    OnActiveDataSelectionChanged(EventArgs.Empty);
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.AutomoveChanged(ITbxTask caller)
        {
            try
            {
                if (caller == m_nativeTask)
                    OnAutoMoveChanged(EventArgs.Empty);
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.AutoupdateChanged(ITbxTask caller)
        {
            try
            {
                if (caller == m_nativeTask)
                    OnAutoUpdateChanged(EventArgs.Empty);
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.ColourChanged(ITbxTask caller)
        {
            try
            {
                if (caller == m_nativeTask)
                    OnColorChanged(EventArgs.Empty);
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.CursorTimeChanged(ITbxTask caller,
                                 long nTime)
        {
            try
            {
                if (caller == m_nativeTask)
                    OnCursorTimeChanged(EventArgs.Empty);
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.DataSelectionsChanged(ITbxTask caller)
        {
            try
            {
                if (caller == m_nativeTask)
                {
                    if (m_dataSelections != null)
                    {
                        // The collection is marked dirty before the event is raised, so handlers
                        // that read DataSelections run after the cached collection has been
                        // flagged.
                        m_dataSelections.MarkDirty();
                    }
                    OnDataSelectionsChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.DatumChanged(ITbxTask caller, ITbxDataSelection ds)
        {
            try
            {
                if (caller == m_nativeTask)
                    OnDatumChanged(EventArgs.Empty);
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                    // This notification also hands over the datum selection, which may be null; it
                    // is released as well so neither reference is kept.
                    if (ds != null && Marshal.IsComObject(ds)) Marshal.ReleaseComObject(ds);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.DescriptionChanged(ITbxTask caller)
        {
            try
            {
                if (caller == m_nativeTask)
                    OnDescriptionChanged(EventArgs.Empty);
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.NameChanged(ITbxTask caller)
        {
            try
            {
                if (caller == m_nativeTask)
                    OnNameChanged(EventArgs.Empty);
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.Terminating(ITbxTask caller)
        {
            try
            {
                if (caller == m_nativeTask)
                {
                    // When the wrapped task terminates, this wrapper is disposed, which releases
                    // the native task and every cached child wrapper.
                    Dispose();
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.DefaultTimeRegionChanged(ITbxTask2 caller)
        {
            try
            {
                if (caller == m_nativeTask)
                {
                    OnDefaultTimeRegionChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.DataSelectionsOrderChanged(ITbxTask3 caller)
        {
            try
            {
                if (caller == m_nativeTask)
                {
                    OnSortOrderChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.AutoupdateDone(ITbxTask3 caller)
        {
            try
            {
                if (caller == m_nativeTask)
                {
                    OnAutoUpdateDone(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.RegionFinderChanged(ITbxTask4 caller)
        {
            try
            {
                // Acts only after RegionFinders has created the finders wrapper. The native region
                // finder GUID is read and copied to ActiveGuid only when it differs, so an
                // unchanged finder triggers no update.
                if (caller == m_nativeTask && m_nativeTask != null && m_timeRegionFinders != null)
                {
                    using (new PreventReentrancy())
                    {
                        Guid guid;
                        if (HResults.Succeeded(m_nativeTask.get_RegionFinder(out guid)) &&
                            m_timeRegionFinders.ActiveGuid != guid)
                        {
                            m_timeRegionFinders.ActiveGuid = guid;
                        }
                    }
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.IsComparisonTaskChanged(ITbxTask5 caller)
        {
            try
            {
                if (caller == m_nativeTask)
                {
                    OnIsComparisonTaskChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint ITbxTaskNotifications7.ExternalLoadActionChanged(ITbxTask6 caller)
        {
            // This notification and the next one raise no managed event; they only release the
            // caller.
            using (new PreventReentrancy())
            {
                if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
            }
            return 0;
        }

        uint ITbxTaskNotifications7.ExternalLoadTargetIndexChanged(ITbxTask6 caller)
        {
            using (new PreventReentrancy())
            {
                if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
            }
            return 0;
        }

        /// <summary>
        /// Extension notifications carry a factory rather than the task, so no caller check is
        /// made. The cached extensions collection is updated if it exists, and ExtensionsChanged is
        /// raised either way.
        /// </summary>
        uint ITbxTaskExtensionFactoryNotifications.ExtensionAdded(ITbxTaskExtensionFactory caller, string name)
        {
            try
            {
                if (m_taskExtensions != null)
                {
                    m_taskExtensions.ExtensionAdded(caller, name);
                }
                OnExtensionsChanged(EventArgs.Empty);
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        /// <summary>
        /// Mirrors ExtensionAdded for a removed extension; the caller is released in the finally
        /// block.
        /// </summary>
        uint ITbxTaskExtensionFactoryNotifications.ExtensionRemoved(ITbxTaskExtensionFactory caller, string name)
        {
            try
            {
                if (m_taskExtensions != null)
                {
                    m_taskExtensions.ExtensionRemoved(caller, name);
                }
                OnExtensionsChanged(EventArgs.Empty);
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller)) Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        /// <summary>
        /// Subscribe calls not yet balanced by Unsubscribe; the native connections exist only while
        /// this is above 0.
        /// </summary>
        int m_nConnections;
        DataAnalysis.ADM m_adm;
        /// <summary>
        /// Cookie for the ITbxTaskNotifications7 connection, filled by SubscribeToObject and handed
        /// back to UnsubscribeFromObject.
        /// </summary>
        int m_nCookie;
        /// <summary>
        /// Cookie for the extension factory notification connection, used the same way.
        /// </summary>
        int m_nTaskExtensionFactoryCookie;

        /// <summary>
        /// The wrapped native task; every member checks it for null before calling out, and Dispose
        /// clears it.
        /// </summary>
        ITbxTask7 m_nativeTask;
        /// <summary>
        /// Child wrappers created on first access; each one, like the ADM wrapper, is disposed and
        /// cleared in Dispose(true).
        /// </summary>
        TbxDataSelections m_dataSelections;
        TbxTimeRegionFinders m_timeRegionFinders;
        TbxPlaybackController m_playbackController;
        TbxTaskExtensions m_taskExtensions;
        TbxZoomStack m_zoomStack;
    }
}
