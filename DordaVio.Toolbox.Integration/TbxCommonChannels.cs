/*
 * Backs the CommonChannels properties with a native ITbxCommonChannels4 object, one native
 * get_/put_ pair per property. Each getter passes a string that starts as String.Empty to the
 * native getter and wraps the result in a new QuantifiedName. Each setter sends value.ToString()
 * to the native setter. Nothing is cached, so every read and write is a fresh native call, always
 * made inside a PreventReentrancy scope. With no native object, whether none was passed in or
 * Dispose cleared it, getters build their QuantifiedName from an empty string and setters do
 * nothing.
 */
using System;
using System.Runtime.InteropServices;

using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    internal sealed class TbxCommonChannels : CommonChannels
    {
        /// <summary>
        /// Null after Dispose, or from the start if the constructor received null; every property
        /// tests it before calling out.
        /// </summary>
        private ITbxCommonChannels4 m_nativeCommonChannels;

        /// <summary>
        /// Null is accepted here; the properties then fall back to empty names instead of failing.
        /// </summary>
        internal TbxCommonChannels(ITbxCommonChannels4 nativeCommonChannels)
        {
            m_nativeCommonChannels = nativeCommonChannels;
        }

        /// <summary>
        /// The release is not gated on disposing, so it runs for both Dispose and the finalizer.
        /// The null check and the reset below make a second call skip it, and the finally ensures
        /// base.Dispose runs even if the release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        // ReleaseComObject throws for a managed implementation, so it is only
                        // called on a real COM object.
                        if(Marshal.IsComObject(m_nativeCommonChannels))
                        {
                            Marshal.ReleaseComObject(m_nativeCommonChannels);
                        }
                    }

                    m_nativeCommonChannels = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Finalizer path: Dispose(false) still drops the COM reference held by this instance.
        /// </summary>
        ~TbxCommonChannels()
        {
            Dispose(false);
        }

        public override QuantifiedName Distance
        {
            get
            {
                // Starting from String.Empty means that, with no native object, the property
                // yields a QuantifiedName over an empty string.
                string dist = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    // The scope covers only the native call; the QuantifiedName is built after it
                    // ends.
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_Distance(out dist);
                    }
                }

                return new QuantifiedName(dist);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        // The native side receives the name only in its text form,
                        // value.ToString().
                        m_nativeCommonChannels.put_Distance(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Uses the get_CorrectedDistance/put_CorrectedDistance pair, with the same empty-string
        /// fallback as Distance.
        /// </summary>
        public override QuantifiedName CorrectedDistance
        {
            get
            {
                string correctDist = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_CorrectedDistance(out correctDist);
                    }
                }

                return new QuantifiedName(correctDist);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_CorrectedDistance(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Follows the Distance pattern with get_LapDistance/put_LapDistance; each read constructs
        /// a new QuantifiedName.
        /// </summary>
        public override QuantifiedName LapDistance
        {
            get
            {
                string lapDist = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_LapDistance(out lapDist);
                    }
                }

                return new QuantifiedName(lapDist);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_LapDistance(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// A read straight after a write goes back to the native object, so it shows what the
        /// native side stored, not a copy of the value just set.
        /// </summary>
        public override QuantifiedName Speed
        {
            get
            {
                string speed = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_Speed(out speed);
                    }
                }

                return new QuantifiedName(speed);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_Speed(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Backed by get_CorrectedSpeed/put_CorrectedSpeed; once disposed, the setter returns
        /// without doing anything.
        /// </summary>
        public override QuantifiedName CorrectedSpeed
        {
            get
            {
                string correctedSpeed = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_CorrectedSpeed(out correctedSpeed);
                    }
                }

                return new QuantifiedName(correctedSpeed);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_CorrectedSpeed(value.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Backed by get_LateralAcceleration/put_LateralAcceleration, in the same read-wrap and
        /// ToString-write pattern.
        /// </summary>
        public override QuantifiedName LateralAcceleration
        {
            get
            {
                string lateralAcc = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_LateralAcceleration(out lateralAcc);
                    }
                }

                return new QuantifiedName(lateralAcc);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_LateralAcceleration(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Backed by get_FuelUsed/put_FuelUsed; without a native object it reads as an empty name.
        /// </summary>
        public override QuantifiedName FuelUsed
        {
            get
            {
                string fuel = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_FuelUsed(out fuel);
                    }
                }

                return new QuantifiedName(fuel);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_FuelUsed(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// MapPositionD, X, Y and Z each go through their own native pair; writing one issues no
        /// call for the others.
        /// </summary>
        public override QuantifiedName MapPositionD
        {
            get
            {
                string mapPosD = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_MapPositionD(out mapPosD);
                    }
                }

                return new QuantifiedName(mapPosD);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_MapPositionD(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Backed by get_MapPositionX/put_MapPositionX.
        /// </summary>
        public override QuantifiedName MapPositionX
        {
            get
            {
                string mapPosX = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_MapPositionX(out mapPosX);
                    }
                }

                return new QuantifiedName(mapPosX);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_MapPositionX(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Backed by get_MapPositionY/put_MapPositionY.
        /// </summary>
        public override QuantifiedName MapPositionY
        {
            get
            {
                string mapPosY = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_MapPositionY(out mapPosY);
                    }
                }

                return new QuantifiedName(mapPosY);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_MapPositionY(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Backed by get_MapPositionZ/put_MapPositionZ.
        /// </summary>
        public override QuantifiedName MapPositionZ
        {
            get
            {
                string mapPosZ = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_MapPositionZ(out mapPosZ);
                    }
                }

                return new QuantifiedName(mapPosZ);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_MapPositionZ(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Backed by get_GlobalTime/put_GlobalTime; like the others, it is passed as a text name,
        /// not a time value.
        /// </summary>
        public override QuantifiedName GlobalTime
        {
            get
            {
                string time = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_GlobalTime(out time);
                    }
                }

                return new QuantifiedName(time);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_GlobalTime(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Backed by get_Longitude/put_Longitude.
        /// </summary>
        public override QuantifiedName Longitude
        {
            get
            {
                string longitude = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_Longitude(out longitude);
                    }
                }

                return new QuantifiedName(longitude);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_Longitude(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Backed by get_Latitude/put_Latitude.
        /// </summary>
        public override QuantifiedName Latitude
        {
            get
            {
                string latitude = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_Latitude(out latitude);
                    }
                }

                return new QuantifiedName(latitude);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_Latitude(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Backed by get_Altitude/put_Altitude.
        /// </summary>
        public override QuantifiedName Altitude
        {
            get
            {
                string altitude = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_Altitude(out altitude);
                    }
                }

                return new QuantifiedName(altitude);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_Altitude(value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The managed Heading property is backed by the native GPSHeading accessors; only the
        /// names differ from the usual pattern.
        /// </summary>
        public override QuantifiedName Heading
        {
            get
            {
                string heading = String.Empty;

                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.get_GPSHeading(out heading);
                    }
                }

                return new QuantifiedName(heading);
            }
            set
            {
                if(m_nativeCommonChannels != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeCommonChannels.put_GPSHeading(value.ToString());
                    }
                }
            }
        }
    }
}
