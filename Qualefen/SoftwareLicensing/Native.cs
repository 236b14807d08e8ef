using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using Qualefen.SoftwareLicensing.Runtime;

namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// Managed face of the licensing runtime. Each call hands its arguments to a runtime entry point,
    /// turns a non-zero status into a <see cref="LicensingException"/> and copies the returned buffer
    /// before releasing it.
    /// </summary>
    public static unsafe class Native
    {
        /// <summary>Queries the licence containers for a scope, answering in the given format.</summary>
        public static string GetInformation(string scope, string format)
        {
            sbyte* info;
            int length;
            fixed (char* pScope = scope)
            fixed (char* pFormat = format)
            {
                Check(LicensingRuntime.QueryInfo(pScope, pFormat, &info, &length));
            }
            return BytesToString(info, length);
        }

        /// <summary>Gets the C2V fingerprint of this machine for a new activation.</summary>
        public static string GetFingerprint()
        {
            sbyte* info;
            int length;
            Check(LicensingRuntime.GetKeyInfo(&info, &length));
            return BytesToString(info, length);
        }

        /// <summary>Gets the C2V update information of the container with the given id.</summary>
        public static string GetUpdateInformation(string id)
        {
            sbyte* info;
            int length;
            fixed (char* pId = id)
            {
                Check(LicensingRuntime.QueryScope(pId, &info, &length));
            }
            return BytesToString(info, length);
        }

        /// <summary>Applies a V2C update and returns its acknowledgement.</summary>
        public static string Update(string update)
        {
            using (Stream acknowledgement = Update(new MemoryStream(Encoding.UTF8.GetBytes(update))))
            using (StreamReader reader = new StreamReader(acknowledgement, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Applies a V2C update read from a stream and returns its acknowledgement.</summary>
        public static Stream Update(Stream update)
        {
            byte* acknowledgement;
            int length;
            fixed (byte* pUpdate = ReadTerminated(update))
            {
                Check(LicensingRuntime.ApplyUpdate(pUpdate, &acknowledgement, &length));
            }
            return TakeStream(acknowledgement, length);
        }

        /// <summary>Gets the recipient information of this machine, to receive a loan or a transfer.</summary>
        public static Stream GetRecipientInformation()
        {
            byte* data;
            int length;
            Check(LicensingRuntime.GetData(&data, &length));
            return TakeStream(data, length);
        }

        /// <summary>Loans a product of a container to the recipient for the given number of days.</summary>
        public static Stream Detach(string containerId, string productId, int days, Stream recipient)
        {
            return Transform(containerId, $"<detach product=\"{productId}\" days=\"{days}\" />", recipient);
        }

        /// <summary>Transfers a container to the recipient.</summary>
        public static Stream Rehost(string containerId, Stream recipient)
        {
            return Transform(containerId, "<rehost />", recipient);
        }

        /// <summary>Returns a loaned container early.</summary>
        public static Stream CancelLoan(string containerId)
        {
            return Transform(containerId, "<cancel />", null);
        }

        static Stream Transform(string containerId, string action, Stream recipient)
        {
            string scope = $"<haspscope><hasp id=\"{containerId}\" /></haspscope>";
            byte* data;
            int length;
            fixed (char* pScope = scope)
            fixed (char* pAction = action)
            fixed (byte* pRecipient = recipient == null ? null : ReadTerminated(recipient))
            {
                Check(LicensingRuntime.TransformData(pScope, pAction, pRecipient, &data, &length));
            }
            return TakeStream(data, length);
        }

        static void Check(int status)
        {
            if (status != (int)Status.StatusOk)
            {
                throw new LicensingException((Status)status);
            }
        }

        /// <summary>The runtime reads its input up to a terminating zero byte.</summary>
        static byte[] ReadTerminated(Stream stream)
        {
            MemoryStream buffer = new MemoryStream();
            stream.CopyTo(buffer);
            buffer.WriteByte(0);
            return buffer.ToArray();
        }

        static string BytesToString(sbyte* pData, int nLength)
        {
            try
            {
                return new string(pData, 0, nLength, Encoding.UTF8);
            }
            finally
            {
                LicensingRuntime.FreeBuffer(pData);
            }
        }

        static Stream TakeStream(byte* pData, int nLength)
        {
            try
            {
                Stream result = BytesToStream(pData, nLength);
                result.Position = 0;
                return result;
            }
            finally
            {
                LicensingRuntime.FreeBuffer(pData);
            }
        }

        /// <summary>
        /// Copies the native bytes into a managed MemoryStream, so the result stays valid after the
        /// native buffer is freed.
        /// </summary>
        private unsafe static System.IO.Stream BytesToStream(byte* pData, int nLength)
        {
            System.IO.UnmanagedMemoryStream stream = null;
            System.IO.Stream result;
            System.IO.UnmanagedMemoryStream source = new System.IO.UnmanagedMemoryStream(pData, nLength);
            bool succeeded = false;
            try
            {
                stream = source;
                result = new System.IO.MemoryStream();
                stream.CopyTo(result);
                succeeded = true;
            }
            finally 
            {
                if (!succeeded) 
                {
                    // On failure the source is disposed here and the exception keeps propagating;
                    // on success it is disposed after the finally block.
                    stream.Dispose();
                }
            }
            stream.Dispose();
            return result;
        }
    }
}
