/*
 * Wraps a native time-region navigator and keeps two notification subscriptions: one on the
 * navigator itself and one on whichever region finder it currently uses. When the navigator
 * switches finders, the old finder's subscription and COM reference are dropped and the new finder
 * is followed. Either kind of notification ends in the data selection's UpdateTimeRegions, which
 * then reads the regions through ReadRegions. Dispose drops the finder first and then the
 * navigator.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// Wraps the native time-region navigator of a data selection. The data selection drops and
    /// disposes it when the host reports TimeRegionNavigatorChanged, and makes a new one on the
    /// next read of Navigator. The regions (laps...) come from the navigator's region finder; when
    /// the finder or its regions change, the data selection reads them again.
    /// </summary>
    internal sealed class TbxTimeRegionNavigator : TimeRegionNavigator
        , ITbxTimeRegionNavigatorNotifications
        , ITbxTimeRegionFinderNotifications
    {
        private ITbxTimeRegionNavigator m_nativeNavigator;
        private ITbxTimeRegionFinder m_finder;
        /// <summary>
        /// Cookies returned by NotificationHelper when subscribing. They are passed by ref so that
        /// unsubscribing can use them and update them.
        /// </summary>
        private int m_navigatorCookie;
        private int m_finderCookie;
        private TbxDataSelection m_dataSelection;

        internal TbxTimeRegionNavigator(ITbxTimeRegionNavigator nativeNavigator, TbxDataSelection dataSelection)
        {
            m_nativeNavigator = nativeNavigator;
            m_dataSelection = dataSelection;
            // The navigator subscription is made before the finder is read, so a finder change
            // reported from this point on reaches TimeRegionFinderChanged.
            NotificationHelper.SubscribeToObject(m_nativeNavigator, this, typeof(ITbxTimeRegionNavigatorNotifications), ref m_navigatorCookie);
            ITbxTimeRegionFinder finder = null;
            using (new PreventReentrancy())
            {
                m_nativeNavigator.get_TimeRegionFinder(out finder);
            }
            // When the host reports no finder, m_finder is already null, so SetFinder returns at
            // once and no finder subscription is made.
            SetFinder(finder);
        }

        ~TbxTimeRegionNavigator()
        {
            Dispose(false);
        }

        /// <summary>
        /// The regions of the active finder, in its order; none without a finder.
        /// </summary>
        internal List<TimeRegion> ReadRegions()
        {
            List<TimeRegion> result = new List<TimeRegion>();
            ITbxTimeRegions regions;
            using (new PreventReentrancy())
            {
                // With no finder, a failed call or a null collection, the result is an empty list
                // rather than null.
                if (m_finder == null || !HResults.Succeeded(m_finder.get_Regions(out regions)) || regions == null)
                {
                    return result;
                }
                // ITbxTimeRegions2 is optional. Without it, regions get no identifier and no
                // extended properties.
                ITbxTimeRegions2 regions2 = regions as ITbxTimeRegions2;
                int count;
                if (!HResults.Succeeded(regions.get_Count(out count)))
                {
                    // A failed count read is treated as zero regions, giving an empty list.
                    count = 0;
                }
                for (int i = 0; i < count; i++)
                {
                    long start, end;
                    string description;
                    bool hidden, set, isSlow;
                    int identifier;
                    double averageSpeed;
                    // A region whose start or end can't be read is left out. The list can then be
                    // shorter than count, and list positions no longer match native indices.
                    if (!HResults.Succeeded(regions.get_Start(i, out start)) || !HResults.Succeeded(regions.get_End(i, out end)))
                    {
                        continue;
                    }
                    // The HRESULTs of description and hidden are not checked; a null description
                    // becomes an empty string below.
                    regions.get_Description(i, i, out description);
                    regions.get_Hidden(i, out hidden);
                    TimeRegion region = regions2 != null && HResults.Succeeded(regions2.get_Identifier(i, out identifier))
                        ? new TimeRegion(start, end, description ?? string.Empty, hidden, identifier)
                        : new TimeRegion(start, end, description ?? string.Empty, hidden);
                    // Speed and slowness are applied only when the region reports them as set and
                    // both values read successfully.
                    if (regions2 != null && HResults.Succeeded(regions2.get_ExtendedPropertiesSet(i, out set)) && set &&
                        HResults.Succeeded(regions2.get_AverageSpeed(i, out averageSpeed)) && HResults.Succeeded(regions2.get_IsSlow(i, out isSlow)))
                    {
                        region.SetExtendedProperties(averageSpeed, isSlow);
                    }
                    result.Add(region);
                }
                if (Marshal.IsComObject(regions))
                {
                    Marshal.ReleaseComObject(regions);
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the finder in use, so that its RegionsChanged reaches this object.
        /// </summary>
        private void SetFinder(ITbxTimeRegionFinder finder)
        {
            // Passing the finder already held does nothing, so the same finder is never subscribed
            // twice. This includes null replacing null.
            if (ReferenceEquals(finder, m_finder))
            {
                return;
            }
            if (m_finder != null)
            {
                // The old finder is unsubscribed before its COM reference is released, while the
                // cookie still refers to a live object.
                NotificationHelper.UnsubscribeFromObject(m_finder, ref m_finderCookie);
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(m_finder))
                    {
                        Marshal.ReleaseComObject(m_finder);
                    }
                }
            }
            m_finder = finder;
            NotificationHelper.SubscribeToObject(m_finder, this, typeof(ITbxTimeRegionFinderNotifications), ref m_finderCookie);
        }

        uint ITbxTimeRegionNavigatorNotifications.TimeRegionFinderChanged(ITbxTimeRegionFinder timeRegionFinder)
        {
            // The finder is swapped first, so the following UpdateTimeRegions reads regions from
            // the new finder.
            SetFinder(timeRegionFinder);
            RegionsChanged();
            return HResults.OK;
        }

        uint ITbxTimeRegionFinderNotifications.RegionsChanged()
        {
            RegionsChanged();
            return HResults.OK;
        }

        private void RegionsChanged()
        {
            // Once disposing has cleared m_dataSelection, late notifications are ignored.
            if (m_dataSelection != null)
            {
                m_dataSelection.UpdateTimeRegions();
            }
        }

        /// <summary>
        /// The native navigator and finder are released on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_dataSelection = null;
            }
            // Unsubscribes from and releases the current finder, and leaves m_finder null.
            SetFinder(null);
            if (m_nativeNavigator != null)
            {
                NotificationHelper.UnsubscribeFromObject(m_nativeNavigator, ref m_navigatorCookie);
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(m_nativeNavigator))
                    {
                        Marshal.ReleaseComObject(m_nativeNavigator);
                    }
                }
                m_nativeNavigator = null;
            }
            base.Dispose(disposing);
        }
    }
}
