/*
 * Exposes a managed CircuitMap to native callers through the numbered ITbxCircuitMapData
 * interfaces and relays the map's change events back to them. Each get_ and put_ method returns a
 * uint HRESULT. That is S_OK on success, or whatever Marshal.GetHRForException produces for the
 * caught exception. Out parameters are preset to null or zero, so a failed call still leaves them
 * defined. Writes hold m_updatingValues around the map update, so the change events they cause are
 * not echoed to the native sinks. The constructor subscribes nine map events. Dispose removes
 * them, drops the map and disposes the notification proxy, after which the get_ and put_ methods
 * return the code of the resulting exception.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    internal sealed class TbxCircuitMapWrapper : TbxNotificationsBase,
        ITbxCircuitMapData4, ITbxCircuitMapData3, ITbxCircuitMapData2, ITbxCircuitMapData
    {
        /// <summary>
        /// The map every accessor reads and writes; null once Dispose has run with disposing true.
        /// </summary>
        CircuitMap m_map;
        /// <summary>
        /// Set only while this wrapper itself writes to the map (the put_ methods,
        /// PutSegmentTypeColour) or fires Terminate. The guarded handlers check it, so a change a
        /// native caller made is not reported back to the sinks. It is a plain flag, not a count.
        /// Each put path clears it again, since its catch takes every exception.
        /// </summary>
        bool m_updatingValues;
        /// <summary>
        /// Fan-out point for the notification sinks. Every handler below and Terminate fire through
        /// it, and GetProxies hands it to the base class.
        /// </summary>
        TbxNotificationProxy<ITbxCircuitMapDataNotifications3> m_circuitMapNotifications =
            new TbxNotificationProxy<ITbxCircuitMapDataNotifications3>(0);

        /// <summary>
        /// Rejecting a null map here lets the accessors assume m_map is set until disposal; the
        /// nine subscriptions below are the events this wrapper relays.
        /// </summary>
        public TbxCircuitMapWrapper(CircuitMap map)
        {
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            m_map = map;

            m_map.ColorsChanged +=
                new EventHandler(m_map_ColorsChanged);

            m_map.InitialAngleChanged +=
                new EventHandler(m_map_InitialAngleChanged);

            m_map.LengthChanged +=
                new EventHandler(m_map_LengthChanged);

            m_map.TypicalDurationChanged +=
                new EventHandler(m_map_TypicalDurationChanged);

            m_map.NameChanged +=
                new EventHandler(m_map_NameChanged);

            m_map.PointsChanged +=
                new EventHandler(m_map_PointsChanged);

            m_map.SegmentsChanged +=
                new EventHandler(m_map_SegmentsChanged);

            m_map.SplitsChanged +=
                new EventHandler(m_map_SplitsChanged);
            
            m_map.Terminating +=
                new EventHandler(m_map_Terminating);
        }

        /// <summary>
        /// base.Dispose runs first, and with disposing false nothing else happens. Removal works
        /// with fresh delegate instances because delegates compare equal by target and method.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                m_map.ColorsChanged -=
                    new EventHandler(m_map_ColorsChanged);

                m_map.InitialAngleChanged -=
                    new EventHandler(m_map_InitialAngleChanged);

                m_map.LengthChanged -=
                    new EventHandler(m_map_LengthChanged);

                m_map.TypicalDurationChanged -=
                    new EventHandler(m_map_TypicalDurationChanged);

                m_map.NameChanged -=
                    new EventHandler(m_map_NameChanged);

                m_map.PointsChanged -=
                    new EventHandler(m_map_PointsChanged);

                m_map.SegmentsChanged -=
                    new EventHandler(m_map_SegmentsChanged);

                m_map.SplitsChanged -=
                    new EventHandler(m_map_SplitsChanged);

                m_map.Terminating -=
                    new EventHandler(m_map_Terminating);
                
                // Once cleared, accessor calls fail through the caught NullReferenceException
                // instead of reading a map whose events are no longer relayed.
                m_map = null;

                // Disposed only after every handler, which fires through it, has been detached
                // from the map.
                m_circuitMapNotifications.Dispose();
                m_circuitMapNotifications = null;
            }
        }

        #region ITbxCircuitMapData members

        /// <summary>
        /// The name is returned as the map holds it, which may be null or empty. If the map getter
        /// throws, strName stays null.
        /// </summary>
        public uint get_Name(out string strName)
        {
            uint result = (uint)HRESULT.E_FAIL;
            strName = null;

            try
            {
                strName = m_map.Name;
                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            return result;
        }

        /// <summary>
        /// fLength stays 0.0 on failure, so callers must judge success by the HRESULT, not the
        /// value.
        /// </summary>
        public uint get_Length(out float fLength)
        {
            uint result = (uint)HRESULT.E_FAIL;
            fLength = 0.0f;

            try
            {
                fLength = m_map.Length;
                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            return result;
        }

        /// <summary>
        /// Same pattern as get_Length: dAngle is 0.0 unless the read succeeds.
        /// </summary>
        public uint get_InitialAngle(out float dAngle)
        {
            uint result = (uint)HRESULT.E_FAIL;
            dAngle = 0.0f;

            try
            {
                dAngle = m_map.InitialAngle;
                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            return result;
        }

        /// <summary>
        /// Older point layout without z. X, Y and Distance each go through an int cast, so a
        /// fractional value loses its fraction toward zero (12.7 becomes 12, -3.4 becomes -3), and
        /// Z is not passed on. The result is a new array in the order the map enumerates its
        /// points.
        /// </summary>
        public uint get_Points(out OldMapPoint[] aPoints)
        {
            uint result = (uint)HRESULT.E_FAIL;
            aPoints = null;

            try
            {
                aPoints = m_map.Points.Select(
                    mapPoint =>
                    {
                        return new OldMapPoint()
                        {
                            x = (int)mapPoint.X,
                            y = (int)mapPoint.Y,
                            d = (int)mapPoint.Distance
                        };
                    }).ToArray();

                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            return result;
        }

        /// <summary>
        /// Only type, first and last point index, label and name are filled in. The start and end
        /// distances a managed segment carries are not copied; the array is a new snapshot in map
        /// order.
        /// </summary>
        public uint get_Segments(out Native.MapSegment[] aSegments)
        {
            uint result = (uint)HRESULT.E_FAIL;
            aSegments = null;
            
            try
            {
                aSegments = m_map.Segments.Select(segment =>
                    {
                        return new Native.MapSegment()
                        {
                            eType = segment.Type,
                            nFirstPoint = segment.StartPoint,
                            nLastPoint = segment.EndPoint,
                            strLabel = segment.Label,
                            strName = segment.Name
                        };
                    }).ToArray();

                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            return result;
        }

        #endregion

        #region ITbxCircuitMapData2 members

        /// <summary>
        /// ToArray copies the splits, so the caller's array does not alias the map's list; an empty
        /// list gives an empty array, not null.
        /// </summary>
        public uint get_Splits(out float[] aSplits)
        {
            uint result = (uint)HRESULT.E_FAIL;
            aSplits = null;

            try
            {
                aSplits = m_map.Splits.ToArray();
                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            return result;
        }

        #endregion

        #region ITbxCircuitMapData3 members

        /// <summary>
        /// ColorTranslator.ToOle turns the System.Drawing colour into an OLE colour int with red in
        /// the low byte, e.g. pure red (255, 0, 0) becomes 0x000000FF. The cast to uint only
        /// reinterprets the bits for the native side.
        /// </summary>
        public uint GetSegmentTypeColour(MapSegmentType type, out uint nColour)
        {
            uint result = (uint)HRESULT.E_FAIL;
            nColour = 0;
            
            try
            {
                nColour = (uint)System.Drawing.ColorTranslator.ToOle(
                    m_map.GetSegmentTypeColor(type));
                
                result = (uint)HRESULT.S_OK;
            } 
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            return result;
        }

        /// <summary>
        /// What counts as an invalid name is decided by the map setter; its exception becomes the
        /// returned HRESULT. Any NameChanged this assignment raises is not relayed, because the
        /// flag is set.
        /// </summary>
        public uint put_Name(string strName)
        {
            uint result = (uint)HRESULT.E_INVALIDARG;
            m_updatingValues = true;

            try
            {
                m_map.Name = strName;
                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            m_updatingValues = false;

            return result;
        }

        /// <summary>
        /// Same suppression as put_Name: a LengthChanged caused by this write is not forwarded to
        /// the sinks.
        /// </summary>
        public uint put_Length(float fLength)
        {
            uint result = (uint)HRESULT.E_INVALIDARG;
            m_updatingValues = true;

            try
            {
                m_map.Length = fLength;
                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            m_updatingValues = false;

            return result;
        }

        /// <summary>
        /// Newer point layout: X, Y, Z and Distance are copied without any int cast, so nothing is
        /// truncated, unlike the OldMapPoint version.
        /// </summary>
        public uint get_Points(out TbxMapPoint[] aPoints)
        {
            uint result = (uint)HRESULT.E_FAIL;
            aPoints = null;

            try
            {
                aPoints = m_map.Points.Select(
                    mapPoint =>
                    {
                        return new TbxMapPoint()
                        {
                            x = mapPoint.X,
                            y = mapPoint.Y,
                            z = mapPoint.Z,
                            d = mapPoint.Distance
                        };
                    }).ToArray();

                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            return result;
        }

        /// <summary>
        /// A null array gives E_POINTER and leaves both the map and the flag untouched. Each
        /// segment's first and last point indices are looked up in m_map.Points for its start and
        /// end distances. For example, nFirstPoint 4 and nLastPoint 9 take the Distance of points 4
        /// and 9. The whole collection is built before it is assigned, so if any lookup throws, the
        /// map's existing segments are not replaced.
        /// </summary>
        public uint put_Segments(
            ref Native.MapSegment[] nativeSegments)
        {
            uint result = (uint)HRESULT.E_POINTER;

            if (nativeSegments != null)
            {
                result = (uint)HRESULT.E_FAIL;
                m_updatingValues = true;
            
                try
                {
                    MapSegments segments = new MapSegments();

                    foreach (Native.MapSegment segment in nativeSegments)
                    {
                        segments.Add(
                            new DataAnalysis.MapSegment(segment.strName,
                                segment.strLabel, m_map.Points[segment.nFirstPoint].Distance,
                                m_map.Points[segment.nLastPoint].Distance,
                                segment.eType, segment.nFirstPoint, segment.nLastPoint));
                    }

                    // Replaces the segment collection in one assignment; any SegmentsChanged it
                    // raises is not relayed while the flag is set.
                    m_map.Segments = segments;

                    result = (uint)HRESULT.S_OK;
                }
                catch (Exception e)
                {
                    result = (uint)Marshal.GetHRForException(e);
                }

                m_updatingValues = false;
            }

            return result;
        }

        /// <summary>
        /// Unlike put_Segments, this edits the map's split list in place. It is cleared and
        /// refilled in array order, so an exception partway through leaves only the splits added
        /// before it. An empty array clears all splits, a null one gives E_POINTER, and any
        /// SplitsChanged raised meanwhile is not relayed.
        /// </summary>
        public uint put_Splits(float[] aSplits)
        {
            uint result = (uint)HRESULT.E_POINTER;

            if (aSplits != null)
            {
                result = (uint)HRESULT.E_FAIL;
                m_updatingValues = true;

                try
                {
                    m_map.Splits.Clear();

                    foreach (float split in aSplits)
                    {
                        m_map.Splits.Add(split);
                    }

                    result = (uint)HRESULT.S_OK;
                }
                catch (Exception e)
                {
                    result = (uint)Marshal.GetHRForException(e);
                }

                m_updatingValues = false;
            }

            return result;
        }

        #endregion

        #region ITbxCircuitMapData4 members

        /// <summary>
        /// strType stays null if reading the map's type throws.
        /// </summary>
        public uint get_Type(out string strType)
        {
            uint result = (uint)HRESULT.E_FAIL;
            strType = null;

            try
            {
                strType = m_map.Type;
                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            return result;
        }

        /// <summary>
        /// The map's long value is passed through with no unit conversion; duration is 0 on
        /// failure.
        /// </summary>
        public uint get_TypicalDuration(out long duration)
        {
            uint result = (uint)HRESULT.E_FAIL;
            duration = 0;
            
            try
            {
                duration = m_map.TypicalDuration;
                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            return result;
        }

        /// <summary>
        /// The flag keeps the TypicalDurationChanged caused by this write from being echoed, as in
        /// put_Length.
        /// </summary>
        public uint put_TypicalDuration(long duration)
        {
            uint result = (uint)HRESULT.E_INVALIDARG;
            m_updatingValues = true;

            try
            {
                m_map.TypicalDuration = duration;
                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            m_updatingValues = false;

            return result;
        }

        /// <summary>
        /// Tells the sinks directly that this map is terminating, without touching the map itself.
        /// The flag is held during Fire so the guarded handlers stay quiet for any map change the
        /// sinks cause while handling it. S_OK is returned once Fire returns.
        /// </summary>
        public uint Terminate()
        {
            m_updatingValues = true;

            m_circuitMapNotifications.Fire(
                sink => sink.Terminating(this));

            m_updatingValues = false;

            return (uint)HRESULT.S_OK;
        }

        /// <summary>
        /// No map is created; the result is always E_NOTIMPL. Before returning, the
        /// runtime-callable wrapper's reference on dataSelection is released inside a
        /// PreventReentrancy scope.
        /// </summary>
        public uint Create(ITbxDataSelection dataSelection, int hwndParent)
        {
            using (new PreventReentrancy())
            {
                // ReleaseComObject throws ArgumentException for a managed object, so it is only
                // called when the selection really is a COM object.
                if (Marshal.IsComObject(dataSelection))
                {
                    Marshal.ReleaseComObject(dataSelection);
                }
            }
            
            return (uint)HRESULT.E_NOTIMPL;
        }

        #endregion

        /// <summary>
        /// Reverse of GetSegmentTypeColour: the uint is reinterpreted as int for
        /// ColorTranslator.FromOle, so 0x000000FF becomes pure red. A ColorsChanged raised during
        /// the set is not relayed.
        /// </summary>
        public uint PutSegmentTypeColour(MapSegmentType eType, uint colSegment)
        {
            uint result = (uint)HRESULT.E_INVALIDARG;
            m_updatingValues = true;

            try
            {
                m_map.SetSegmentTypeColor(eType,
                    System.Drawing.ColorTranslator.FromOle((int)colSegment));

                result = (uint)HRESULT.S_OK;
            }
            catch (Exception e)
            {
                result = (uint)Marshal.GetHRForException(e);
            }

            m_updatingValues = false;

            return result;
        }

        /// <summary>
        /// This wrapper owns one proxy, and it is the only one yielded to the base class.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<TbxNotificationProxy>
            GetProxies()
        {
            yield return m_circuitMapNotifications;
        }

        #region Private methods

        /// <summary>
        /// Relays only changes that did not come from a put_ call on this wrapper.
        /// </summary>
        private void m_map_SplitsChanged(object sender, EventArgs e)
        {
            if (!m_updatingValues)
            {
                m_circuitMapNotifications.Fire(
                    sink => sink.SplitsChanged());
            }
        }

        /// <summary>
        /// The notification carries no data; a sink that wants the new segments reads them back
        /// through get_Segments.
        /// </summary>
        private void m_map_SegmentsChanged(object sender, EventArgs e)
        {
            if (!m_updatingValues)
            {
                m_circuitMapNotifications.Fire(
                    sink => sink.SegmentsChanged());
            }
        }

        /// <summary>
        /// Not gated on m_updatingValues, so every PointsChanged the map raises is relayed, even
        /// one raised during a put_ call.
        /// </summary>
        private void m_map_PointsChanged(object sender, EventArgs e)
        {
            m_circuitMapNotifications.Fire(
                sink => sink.PointsChanged());
        }

        /// <summary>
        /// The name sent is read from the map when the sink is called, not captured when the event
        /// was raised.
        /// </summary>
        private void m_map_NameChanged(object sender, EventArgs e)
        {
            if (!m_updatingValues)
            {
                m_circuitMapNotifications.Fire(
                    sink => sink.NameChanged(m_map.Name));
            }
        }

        /// <summary>
        /// Gated like the name handler; the sinks receive m_map.Length as it stands when each one
        /// is called.
        /// </summary>
        private void m_map_LengthChanged(object sender, EventArgs e)
        {
            if (!m_updatingValues)
            {
                m_circuitMapNotifications.Fire(
                    sink => sink.LengthChanged(m_map.Length));
            }
        }
        
        /// <summary>
        /// The duration is read from the map inside the lambda, so each sink gets the current
        /// value.
        /// </summary>
        private void m_map_TypicalDurationChanged(object sender, EventArgs e)
        {
            if (!m_updatingValues)
            {
                m_circuitMapNotifications.Fire(
                    sink => sink.TypicalDurationChanged(m_map.TypicalDuration));
            }
        }

        /// <summary>
        /// Relayed unconditionally, like PointsChanged, even while a put_ call holds the flag.
        /// </summary>
        private void m_map_InitialAngleChanged(object sender, EventArgs e)
        {
            m_circuitMapNotifications.Fire(
                sink => sink.InitialAngleChanged(m_map.InitialAngle));
        }

        /// <summary>
        /// No colour values travel with the notification; sinks read them per segment type through
        /// GetSegmentTypeColour.
        /// </summary>
        private void m_map_ColorsChanged(object sender, EventArgs e)
        {
            if (!m_updatingValues)
            {
                m_circuitMapNotifications.Fire(
                    sink => sink.ColorsChanged());
            }
        }

        /// <summary>
        /// The map's own Terminating event is relayed with this wrapper as the argument, and is
        /// suppressed like the other gated events while the flag is set.
        /// </summary>
        private void m_map_Terminating(object sender, EventArgs e)
        {
            if (!m_updatingValues)
            {
                m_circuitMapNotifications.Fire(
                    sink => sink.Terminating(this));
            }
        }

        #endregion
    }
}
