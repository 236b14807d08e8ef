/*
 * Holds the descriptive details of one outing: names, comments, an identifier, session, outing and
 * section numbers, and a static-test flag. It also holds the creation time and the local time
 * zone. SetCreationTime stores the creation time as local time and records its UTC offset in
 * minutes, and OutingCreationTimeUtc subtracts that offset. The constructor calls SetCreationTime
 * with the current local time, and later calls replace it. The static Max*Length properties read
 * limits from Module1; the setters store strings without applying those limits.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.DataAccess
{
    public sealed class PdsOutingInformation
    {
        public PdsOutingInformation()
        {
            // Passing false makes DateTime.Now count as local time, so it is stored unchanged and
            // its offset is taken for the current moment.
            this.SetCreationTime(DateTime.Now, false);
        }

        public DateTime OutingCreationTime
        {
            get
            {
                return this.m_outingCreationTime;
            }
        }

        public DateTime OutingCreationTimeUtc
        {
            get
            {
                // For example, a local 14:00 with an offset of 60 gives 13:00 UTC, and with -300
                // it gives 19:00. The offset is the one recorded by SetCreationTime and is not
                // recomputed.
                return this.m_outingCreationTime.AddMinutes(-(double)this.m_utcDifference);
            }
        }

        /// <summary>
        /// This is the standard-time name of the zone that was current when SetCreationTime last
        /// ran, even if the creation time falls in daylight time.
        /// </summary>
        public string TimeZoneName
        {
            get
            {
                return this.m_timeZone;
            }
        }

        /// <summary>
        /// Each of these limits is read from Module1 on every access; nothing in this class checks
        /// Location or the other strings against them.
        /// </summary>
        public static int MaxTimeZoneLength
        {
            get
            {
                return Module1.GetMaxOutingInfoTimeZoneNameLength();
            }
        }

        /// <summary>
        /// The string fields start out empty, not null, but the setters accept null and any length.
        /// </summary>
        public string Location
        {
            get
            {
                return this.m_location;
            }
            set
            {
                this.m_location = value;
            }
        }

        public static int MaxLocationLength
        {
            get
            {
                return Module1.GetMaxOutingInfoLocationLength();
            }
        }

        public string Name
        {
            get
            {
                return this.m_name;
            }
            set
            {
                this.m_name = value;
            }
        }

        public static int MaxNameLength
        {
            get
            {
                return Module1.GetMaxOutingInfoNameLength();
            }
        }

        public string ShortComment
        {
            get
            {
                return this.m_shortComment;
            }
            set
            {
                this.m_shortComment = value;
            }
        }

        public static int MaxShortCommentLength
        {
            get
            {
                return Module1.GetMaxOutingInfoShortCommentLength();
            }
        }

        public string LongComment
        {
            get
            {
                return this.m_longComment;
            }
            set
            {
                this.m_longComment = value;
            }
        }

        public static int MaxLongCommentLength
        {
            get
            {
                return Module1.GetMaxOutingInfoLongCommentLength();
            }
        }

        public string UserComment
        {
            get
            {
                return this.m_userComment;
            }
            set
            {
                this.m_userComment = value;
            }
        }

        public static int MaxUserCommentLength
        {
            get
            {
                return Module1.GetMaxOutingInfoUserCommentLength();
            }
        }

        public string SystemDetails
        {
            get
            {
                return this.m_systemDetails;
            }
            set
            {
                this.m_systemDetails = value;
            }
        }

        public static int MaxSystemDetailsLength
        {
            get
            {
                return Module1.GetMaxOutingInfoSystemDetailsLength();
            }
        }

        public string ID
        {
            get
            {
                return this.m_id;
            }
            set
            {
                this.m_id = value;
            }
        }

        public static int MaxIDLength
        {
            get
            {
                return Module1.GetMaxOutingInfoIDLength();
            }
        }

        public int SessionNumber
        {
            get
            {
                return this.m_sessionNumber;
            }
            set
            {
                this.m_sessionNumber = value;
            }
        }

        public int OutingNumber
        {
            get
            {
                return this.m_outingNumber;
            }
            set
            {
                this.m_outingNumber = value;
            }
        }

        /// <summary>
        /// No rule links the first, fast and last section numbers; each is stored as given and
        /// starts at 0.
        /// </summary>
        public int FirstSectionNumber
        {
            get
            {
                return this.m_firstSectionNumber;
            }
            set
            {
                this.m_firstSectionNumber = value;
            }
        }

        public int FastSectionNumber
        {
            get
            {
                return this.m_fastSectionNumber;
            }
            set
            {
                this.m_fastSectionNumber = value;
            }
        }

        public int LastSectionNumber
        {
            get
            {
                return this.m_lastSectionNumber;
            }
            set
            {
                this.m_lastSectionNumber = value;
            }
        }

        public bool StaticTest
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_staticTest;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_staticTest = value;
            }
        }

        /// <summary>
        /// isUtc alone decides how creationTime is read. The round trip below clears its Kind, so
        /// the caller's Kind has no effect.
        /// </summary>
        public void SetCreationTime(DateTime creationTime, [MarshalAs(UnmanagedType.U1)] bool isUtc)
        {
            // The zone is read each time this method is called, so the stored name and offset
            // follow the machine's settings at that moment.
            TimeZone timeZone = TimeZone.CurrentTimeZone;
            this.m_timeZone = timeZone.StandardName;

            // The round trip through an OLE Automation date rounds the value to milliseconds and
            // sets Kind to Unspecified. Because of that, ToLocalTime below treats the value as
            // UTC.
            creationTime = DateTime.FromOADate(creationTime.ToOADate());

            if (isUtc)
            {
                // For example, 12:00 UTC in a zone one hour ahead is stored as 13:00.
                this.m_outingCreationTime = timeZone.ToLocalTime(creationTime);
            }
            else
            {
                this.m_outingCreationTime = creationTime;
            }

            // The offset is taken at the stored local time, so any daylight saving in force then
            // is included. The cast drops any fractional minutes.
            TimeSpan span = timeZone.GetUtcOffset(this.m_outingCreationTime);
            this.m_utcDifference = (int)span.TotalMinutes;
        }

        private string m_location = string.Empty;
        private string m_name = string.Empty;
        private string m_shortComment = string.Empty;
        private string m_longComment = string.Empty;
        private string m_userComment = string.Empty;
        private string m_systemDetails = string.Empty;
        private string m_id = string.Empty;
        private int m_sessionNumber;
        private int m_outingNumber;
        private int m_firstSectionNumber;
        private int m_fastSectionNumber;
        private int m_lastSectionNumber;
        private DateTime m_outingCreationTime;
        /// <summary>
        /// This is the number of minutes added to UTC to get m_outingCreationTime; only
        /// SetCreationTime sets it.
        /// </summary>
        private int m_utcDifference;
        private string m_timeZone = string.Empty;
        private bool m_staticTest;
    }
}
