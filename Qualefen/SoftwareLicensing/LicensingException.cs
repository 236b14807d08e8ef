/*
 * Exception that carries a licensing Status code and keeps that code when the exception is
 * serialized and deserialized.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

namespace Qualefen.SoftwareLicensing
{
    [Serializable()]
    public sealed class LicensingException : Exception
    {
        private Status m_status;

        protected LicensingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Field initializers run before the base constructor, so m_statusId already holds its
            // key here.
            m_status = (Status)info.GetValue(m_statusId, typeof(int));
        }

        /// <summary>
        /// Serialization key, shared by GetObjectData and the deserializing constructor so the
        /// status round-trips.
        /// </summary>
        private string m_statusId = "m_status";

        public LicensingException(Status status)
        {
            m_status = status;
        }

        public Status Status
        {
            get
            {
                return m_status;
            }
        }

        
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, 
                 Flags = SecurityPermissionFlag.SerializationFormatter)]        
        public sealed override void GetObjectData(SerializationInfo si, 
                    StreamingContext sc)
        {
            base.GetObjectData(si, sc); 

            // Written after the base data under the same key the deserializing constructor reads.
            si.AddValue(m_statusId, m_status);
        }

    }
}
