using System;
using System.Linq;
using System.Runtime.InteropServices;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// P/Invoke declarations for ole32.
    /// </summary>
    internal class Win32
    {
        /// <summary>
        /// Returns the HRESULT as a signed Int32, unlike the UInt32 constants in HResults, so cast
        /// before comparing. On success the caller owns the returned holder.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern Int32 CreateDataAdviseHolder([MarshalAs(UnmanagedType.Interface)] out IDataAdviseHolder ppDAHolder);
    }

    /// <summary>
    /// The constants are UInt32 to match the uint results of the PreserveSig interface methods. Bit
    /// 31 is the severity bit that Succeeded and Failed test.
    /// </summary>
    internal class HResults
    {
        /// <summary>
        /// The operation ended successfully. 
        /// </summary>
        public const UInt32 S_OK = 0;

        /// <summary>
        /// Same as S_OK.
        /// </summary>
        public const UInt32 OK = S_OK;

        /// <summary>
        /// The first index of the host's 1-based collections.
        /// </summary>
        public const Int32 OneBasedIndexingStart = 1;

        /// <summary>
        /// The text clipboard format, asked for when advising on a host data object.
        /// </summary>
        public const Int32 CF_TEXT = 1;

        /// <summary>
        /// S_FALSE is a success code, so Succeeded(1) returns true even though the call reports a
        /// negative or partial outcome.
        /// </summary>
        public const UInt32 S_FALSE = 1;

        /// <summary>
        /// A call was made to the IAdviseSink::OnDataChange method but the data object does not contain new data. 
        /// </summary>
        public const UInt32 DATA_E_NO_DATA = 0x8004F004;

        /// <summary>
        /// A connection object was not found. 
        /// </summary>
        public const UInt32 OLE_E_NOCONNECTION = 0x80040004;

        /// <summary>
        /// An unexpected error has occurred.
        /// </summary>
        public const UInt32 E_UNEXPECTED = 0x8000FFFF;

        /// <summary>
        /// The function is not implemented.
        /// </summary>
        public const UInt32 E_NOTIMPL = 0x80004001;

        /// <summary>
        /// An unspecified failure has occurred.
        /// </summary>
        public const UInt32 E_FAIL = 0x80004005;

        /// <summary>
        /// The requested operation is not valid on the server.
        /// </summary>
        /// <remarks>
        /// On ITbxServer::DoCommand, this error indicates that the name of the operation specified is not recognized by this server.
        /// </remarks>
        public const UInt32 CMDEXEC_E_NOTSUPPORTED = 0x8004F001;

        /// <summary>
        /// The requested operation is disabled at this point. 
        /// </summary>
        /// <remarks>
        /// On ITbxServer::DoCommand, this error indicates that the operation name is recognized, but this operation
        /// can only be performed when the Toolbox's QueryCommand method would return a cmdStateEnabled CmdState value for
        /// this operation.
        /// 
        /// For example, if the server does not have any open files then this error will be returned when asking it to 
        /// perform the saveFile operation.
        /// </remarks>
        public const UInt32 CMDEXEC_E_DISABLED = 0x8004F002;

        /// <summary>
        /// The requested operation is a valid operation that this server application recognizes, 
        /// however this operation requires that one or more of the command option parameters have 
        /// a valid value. An example would be if the saveFile operation is invoked with an invalid filename as 
        /// one of the optional arguments. 
        /// </summary>
        public const UInt32 CMDEXEC_E_INVALIDOPTION = 0x8004F003;

        /// <summary>
        /// The cancel command request was successful.
        /// </summary>
        public const UInt32 CMDEXEC_S_CANCELLED = 0x0004F004;

        /// <summary>
        /// A storage operation failed because the file is an old version that is
        /// no longer supported in OLE 2. It should be converted using our
        /// conversion utility.
        /// </summary>
        public const UInt32 STG_E_OLDDLL = 0x80030105;

        /// <summary>
        /// Read only.
        /// </summary>
        public const UInt32 E_ACCESSDENIED = 0x80070005;

        /// <summary>
        /// One or more arguments are invalid. Suitable error information will have been passed 
        /// through IErrorInfo::GetDescription. 
        /// </summary>
        public const UInt32 E_INVALIDARG = 0x80070057;

        /// <summary>
        /// Indicates the requested member's parameters are of a type that differs from that required by 
        /// the formal parameters 
        /// </summary>
        public const UInt32 DISP_E_TYPEMISMATCH = 0x80020005;

        /// <summary>
        /// Invalid pointer. 
        /// </summary>
        public const UInt32 E_POINTER = 0x80004003;

        /// <summary>
        /// Indicates Set/GetValueAt were called with an array index that doesn't exist 
        /// </summary>
        public const UInt32 DISP_E_BADINDEX = 0x8002000B;

        /// <summary>
        /// Determines whether a method call and its result succeeded.
        /// </summary>
        public static bool Succeeded(uint hResult)
        {
            // Only bit 31 matters. For example, 0x0004F004 (CMDEXEC_S_CANCELLED) counts as
            // success, and 0x80004005 (E_FAIL) counts as failure.
            return ((hResult & 0x80000000) != 0x80000000);
        }

        /// <summary>
        /// Determines whether a method call and its result failed.
        /// </summary>
        public static bool Failed(uint hResult)
        {
            // Failed is the exact complement of Succeeded.
            return ((hResult & 0x80000000) == 0x80000000);
        }
    }

    /// <summary>
    /// The same result codes as HResults, as an enumeration, for the objects this assembly hands
    /// to the host (cast to uint when returned).
    /// </summary>
    internal enum HRESULT : uint
    {
        S_OK = HResults.S_OK,
        E_NOTIMPL = HResults.E_NOTIMPL,
        E_FAIL = HResults.E_FAIL,
        E_INVALIDARG = HResults.E_INVALIDARG,
        E_POINTER = HResults.E_POINTER,
    }

    /// <summary>
    /// Raw oleaut32 entry points that return HRESULTs as uint. AccessData must be paired with
    /// UnaccessData and Lock with Unlock. Destroy fails while the array is still locked.
    /// </summary>
    internal class SafeArray
    {
        /// <summary>
        /// Creates a one-dimensional array with lower bound lLBound. It returns IntPtr.Zero if the
        /// array cannot be created, and the caller frees the result with Destroy.
        /// </summary>
        [DllImport("oleaut32.dll", EntryPoint = "SafeArrayCreateVector")]
        internal static extern IntPtr CreateVector(VarEnum varType, int lLBound, int cElements);

        /// <summary>
        /// Dimensions are numbered from 1. The upper bound is inclusive: a vector created with
        /// lower bound 0 and 5 elements has bounds 0 and 4, so the count is UBound - LBound + 1.
        /// </summary>
        [DllImport("oleaut32.dll", EntryPoint = "SafeArrayGetLBound")]
        internal static extern uint GetLBound(IntPtr psa, uint nDim, ref int plLBound);

        [DllImport("oleaut32.dll", EntryPoint = "SafeArrayGetUBound")]
        internal static extern uint GetUBound(IntPtr psa, uint nDim, ref int plUBound);

        /// <summary>
        /// Locks the array and returns a pointer to its data. The pointer is valid only until
        /// UnaccessData.
        /// </summary>
        [DllImport("oleaut32.dll", EntryPoint = "SafeArrayAccessData")]
        internal static extern unsafe uint AccessData(IntPtr psa, ref void* pData);

        [DllImport("oleaut32.dll", EntryPoint = "SafeArrayUnaccessData")]
        internal static extern uint UnaccessData(IntPtr psa);

        [DllImport("oleaut32.dll", EntryPoint = "SafeArrayDestroy")]
        internal static extern uint Destroy(IntPtr psa);

        /// <summary>
        /// The copy belongs to the caller and must be freed with Destroy.
        /// </summary>
        [DllImport("oleaut32.dll", EntryPoint = "SafeArrayCopy")]
        internal static extern uint Copy(IntPtr psa, out IntPtr psaOut);

        [DllImport("oleaut32.dll", EntryPoint = "SafeArrayLock")]
        internal static extern uint Lock(IntPtr psa);

        [DllImport("oleaut32.dll", EntryPoint = "SafeArrayUnlock")]
        internal static extern uint Unlock(IntPtr psa);
   }
}
