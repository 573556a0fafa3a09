/*
 * Holds a fixed set of LegacyMarker pairs, routes one-based marker numbers to them and tracks
 * which marker is active. Marker i is built on slots 2i and 2i+1 of the shared arrays. Most calls
 * check that the number lies in 1 through the marker count and quietly return 0 or do nothing
 * otherwise. Reading a position switches an Off marker to Normal first.
 */
using System;
using Agilent.SA.GPSA;
using Agilent.SA.Rlbc;
using Agilent.SA.InstInterfaces;
using Agilent.SA.UIControls;
using Keysight.SA.Data;


namespace Agilent.SA.Rlbc
{
    public class LegacyMarkerAdapter
    {
        private GpsaEngine m_Engine;
        private Object m_StateLock;
        private LegacyDisplayAdapter m_Display;
        /// <summary>
        /// The index into this array is the marker number minus one.
        /// </summary>
        public LegacyMarker[] m_Markers;
        /// <summary>
        /// One-based number of the marker that the overloads without a number act on.
        /// </summary>
        private int m_ActiveMarker = 1;

        public LegacyMarkerAdapter(GpsaEngine engine, Object stateLock, IDataDictionary parms, int numMarkers, LegacyDisplayAdapter display)
        {
            m_Engine = engine;
            m_StateLock = stateLock;
            m_Display = display;
            m_Markers = new LegacyMarker[numMarkers];
            int counter = 0;
            for (int i = 0; i < numMarkers; i++)
            {
                // C# evaluates arguments left to right, so marker i gets slots 2i and 2i+1; the
                // third marker gets 4 and 5. Every construction also switches all marker types
                // off.
                m_Markers[i] = new LegacyMarker(parms, counter++, counter++, engine);
            }
        }

        public double GetMarkerXPos( int markerNumber )
        {
            if ((markerNumber < 1 ) || ( markerNumber > m_Markers.Length))
            {
                return 0;
            }

            // A position query on an Off marker turns it on as Normal, so reading has a side
            // effect.
            if (m_Markers[markerNumber - 1].Mode == LegacyMarkerMode.Off)
            {
                EnableMarker(markerNumber, LegacyMarkerMode.Normal);
            }

            return m_Markers[markerNumber - 1].XValue;
        }

        public double GetMarkerXPos()
        {
            return GetMarkerXPos(m_ActiveMarker);
        }

        public double GetMarkerYPos(int markerNumber)
        {
            if ((markerNumber < 1) || (markerNumber > m_Markers.Length))
            {
                return 0;
            }

            if (m_Markers[markerNumber -1].Mode == LegacyMarkerMode.Off)
            {
                EnableMarker(markerNumber, LegacyMarkerMode.Normal);
            }

            return m_Markers[markerNumber - 1].YValue;
        }

        public double GetMarkerYPos()
        {
            return GetMarkerYPos(m_ActiveMarker);
        }

        /// <summary>
        /// Returns the marker number on success and 0 when it is out of range. Any mode is applied,
        /// including Off.
        /// </summary>
        public int  EnableMarker(int markerID, LegacyMarkerMode mode)
        {
            if ((markerID < 1) || (markerID > m_Markers.Length))
            {
                return 0;
            }

            m_Markers[markerID - 1].Mode = mode;
            return markerID;
        }

        public int EnableMarker(LegacyMarkerMode mode)
        {
            return EnableMarker(m_ActiveMarker, mode);
        }

        /// <summary>
        /// This overload and the next only promote an Off marker to Normal and leave any other mode
        /// alone.
        /// </summary>
        public void EnableMarker()
        {
            if (m_Markers[m_ActiveMarker - 1].Mode == LegacyMarkerMode.Off)
            {
                m_Markers[m_ActiveMarker - 1].Mode = LegacyMarkerMode.Normal;
            }
        }

        public void EnableMarker(LegacyMarker marker)
        {
            if (marker.Mode == LegacyMarkerMode.Off)
            {
                marker.Mode = LegacyMarkerMode.Normal;
            }

        }

        public void DisableMarker(int markerID)
        {
            if ((markerID < 1 ) || (markerID > m_Markers.Length))
            {
                return;                
            }

            m_Markers[markerID - 1].Mode = LegacyMarkerMode.Off;
        }

        public void DisableMarker()
        {
            DisableMarker(m_ActiveMarker);
        }

        public void DisableAllMarkers()
        {
            for (int i = 1; i <= m_Markers.Length; i++)
            {
                DisableMarker(i);
            }
        }

        /// <summary>
        /// A Normal request on a Delta marker is skipped here. Assigning Mode directly would
        /// instead fold the offset into an absolute position and drop the reference.
        /// </summary>
        public LegacyMarker CreateMarker(LegacyMarkerMode mode)
        {
            if (m_Markers[m_ActiveMarker - 1].Mode == LegacyMarkerMode.Off)
            {
                m_Markers[m_ActiveMarker - 1].Mode = mode;
            }
            else if (m_Markers[m_ActiveMarker - 1].Mode == LegacyMarkerMode.Delta &&
                mode == LegacyMarkerMode.Normal)
            {

                // Ignore this request.
                return GetActiveMarker;

            }
            else
            {
                m_Markers[m_ActiveMarker - 1].Mode = mode;
            }

            return GetActiveMarker;
        }

        public LegacyMarker GetActiveMarker
        {
            get { return (m_Markers[m_ActiveMarker - 1]); }
        }

        /// <summary>
        /// The setter clamps to the valid range, e.g. 0 becomes 1, and 9 with four markers becomes
        /// 4.
        /// </summary>
        public int ActiveMarker
        {
            get { return m_ActiveMarker; }
            set
            {
                if (value <= 0)
                {
                    m_ActiveMarker = 1;
                }
                else if (value > m_Markers.Length)
                {
                    m_ActiveMarker = m_Markers.Length;
                }
                else
                {
                    m_ActiveMarker = value;
                }
            }
        }

        /// <summary>
        /// Gives the zero-based normal slot of the active marker, matching the constructor's
        /// layout, e.g. active marker 3 gives slot 4.
        /// </summary>
        public int ActualMarker
        {
            get { return (m_ActiveMarker - 1) * 2; }
        }
    }
}
