/*
 * Holds a COM object that implements IPersistStorage on a compound file kept in memory, and moves
 * that file to and from a .NET Stream. One constructor builds a blank compound file over an
 * HGlobal-backed ILockBytes and calls InitNew. The other reads a length-prefixed byte image from a
 * stream into the ILockBytes, opens it and calls Load. Save runs the IPersistStorage save
 * sequence, then writes the ILockBytes contents with the same Int32 length prefix, so its output
 * is what the loading constructor reads. The static Create overloads return a bare IStorage on a
 * temporary or named file.
 */
using System;
using System.Linq;
using DordaVio.Toolbox.Integration.Native;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace DordaVio.Toolbox.Integration
{
  /// <summary>
  /// Storage (Wrapper)
  /// </summary>
  internal sealed class Storage
  {
    #region Construction

    /// <summary>
    /// Creates the blank storage on the LockBytes
    /// </summary>
    /// <param name="persistStorage">The persist storage.</param>
    public Storage(Object persistStorage)
    {
      // The construction runs inside a PreventReentrancy scope, which is disposed when the block
      // ends, even if a COM call throws.
      using (PreventReentrancy prevent = new PreventReentrancy())
      {
        // A zero handle makes ole32 allocate a fresh, growable HGlobal; passing true frees that
        // memory when the ILockBytes is released, so m_lockBytes owns the bytes.
        UInt32 hResult = UnsafeNativeMethods.CreateILockBytesOnHGlobal(IntPtr.Zero,
          true, out m_lockBytes);

        if (HResults.Succeeded(hResult))
        {
          // Builds a new, empty compound file on the in-memory bytes; DIRECT means writes go
          // straight to the ILockBytes rather than through a transacted copy.
          hResult = UnsafeNativeMethods.StgCreateDocfileOnILockBytes(
            m_lockBytes, (UInt32)(STGM.DIRECT | STGM.CREATE
            | STGM.READWRITE | STGM.SHARE_EXCLUSIVE), 0, out m_storage);

          if (HResults.Failed(hResult))
          {
            m_storage = null;
          }
        }

        // hResult holds the last call's result, so this is true only when both the ILockBytes and
        // the compound file were created; otherwise the constructor returns without throwing and
        // m_persistStorage stays null.
        if (HResults.Succeeded(hResult))
        {
          // The cast throws InvalidCastException if the object does not implement IPersistStorage.
          m_persistStorage = (IPersistStorage)persistStorage;
          // InitNew hands the empty storage to the object for a new document; this constructor
          // calls it in place of Load.
          m_persistStorage.InitNew(m_storage);
        }
      }
    }

    /// <summary>
    /// Loads the storage from the specified stream
    /// </summary>
    /// <param name="persistStorage">The persist storage.</param>
    /// <param name="initialState">The initial state.</param>
    public Storage(Object persistStorage, Stream initialState)
    {
      using (PreventReentrancy prevent = new PreventReentrancy())
      {
        UInt32 hResult = UnsafeNativeMethods.CreateILockBytesOnHGlobal(IntPtr.Zero,
          true, out m_lockBytes);

        if (HResults.Succeeded(hResult))
        {
          // get the number of bytes being loaded.
          Int32 length = new BinaryReader(initialState).ReadInt32();

          // The stream begins with an Int32 byte count, as written by Save, and the ILockBytes is
          // sized to that count before any data is copied; the BinaryReader is not disposed, so
          // the stream stays open.
          hResult = m_lockBytes.SetSize(length);

          if (HResults.Succeeded(hResult))
          {
            // write the data in 100K chucks into the IStorage.
            Int32 totalRead = 0;
            Int32 totalWritten = 0;

            Int32 batchSize = length;

            // The batch is the length capped at 102400: a 250000-byte image is read as 102400,
            // 102400 and 47600 bytes, while a 50000-byte image gets a 50000-byte buffer and one
            // read.
            if (batchSize > 102400)
            {
              batchSize = 102400;
            }

            Byte[] bytes = new Byte[batchSize];

            unsafe
            {
              // fixed pins the reused buffer so the garbage collector cannot move it while native
              // code reads from pv.
              fixed (byte* pv = &bytes[0])
              {
                // The outer loop ends when the declared length has been read or a WriteAt fails;
                // each read is capped at the remaining count, so no bytes past the image are
                // consumed from the stream.
                while (totalRead < length && HResults.Succeeded(hResult))
                {
                  Int32 bytesToRead = length - totalRead;

                  if (bytesToRead > batchSize)
                  {
                    bytesToRead = batchSize;
                  }

                  // Stream.Read may return fewer bytes than asked for, so totalRead advances by
                  // the actual count rather than by bytesToRead.
                  Int32 bytesRead = initialState.Read(bytes, 0, bytesToRead);
                  if (bytesRead == 0)
                  {
                    // A zero read before length bytes arrive means the stream is shorter than its
                    // prefix claims, and construction stops with this exception.
                    throw new EndOfStreamException();
                  }
                  totalRead += bytesRead;

                  // Writes at offset totalWritten until it catches up with totalRead, so the image
                  // lands in the ILockBytes in stream order.
                  while (totalWritten < totalRead && HResults.Succeeded(hResult))
                  {
                    UInt32 bytesWritten;

                    hResult = m_lockBytes.WriteAt(totalWritten, (void*)(pv),
                      bytesRead, out bytesWritten);

                    if (HResults.Succeeded(hResult))
                    {
                      totalWritten += (Int32)bytesWritten;
                    }
                  }
                }
              }
            }

            // The image is opened as storage only after all of it has been copied.
            if (HResults.Succeeded(hResult))
            {
              // The null priority storage and the zero exclusion argument open the whole file; the
              // mode is the blank constructor's without CREATE, so the existing contents are kept.
              hResult = UnsafeNativeMethods.StgOpenStorageOnILockBytes(m_lockBytes, null,
                (UInt32)(STGM.DIRECT | STGM.SHARE_EXCLUSIVE | STGM.READWRITE), 0, 0, out m_storage);

              if (HResults.Failed(hResult))
              {
                m_storage = null;
              }
            }

            if (HResults.Succeeded(hResult))
            {
              m_persistStorage = (IPersistStorage)persistStorage;
              // Load gives the object the existing storage to read its state from; it is the
              // counterpart of InitNew in the blank-storage constructor.
              m_persistStorage.Load(m_storage);
            }
          }
        }
      }
    }
    #endregion

    #region Public Members
    /// <summary>
    /// Saves the storage to the specified stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <returns></returns>
    public bool Save(Stream stream)
    {
      // Stays false if Stat or a ReadAt fails; exceptions from the COM calls propagate instead.
      bool result = false;

      // Checked before any COM call, so a stream that cannot be written leaves the object's save
      // state untouched.
      if (!stream.CanWrite)
      {
        throw new NotSupportedException("The stream does not support writing");
      }

      using (PreventReentrancy prevent = new PreventReentrancy())
      {
        // true tells the object it is saving into the same storage it was initialised or loaded
        // with; the sequence that follows is Save, HandsOffStorage, then SaveCompleted.
        m_persistStorage.Save(m_storage, true);

        // commit the changes in the storage.
        m_storage.Commit(0 /* STGC.STGC_DEFAULT = 0 */);
        // HandsOffStorage makes the object release its hold on m_storage while the raw bytes are
        // read out below; SaveCompleted at the end hands the storage back.
        m_persistStorage.HandsOffStorage();

        // check the size.
        STATSTG stat = new STATSTG();

        // STATFLAG_NONAME skips allocating the name string; only cbSize, the byte count of the
        // in-memory image, is used.
        UInt32 hResult = m_lockBytes.Stat(out stat, 
          1 /* STATFLAG_NONAME = 1 */);

        if (HResults.Succeeded(hResult))
        {
          // cbSize is 64-bit and is narrowed to Int32 to match the Int32 prefix that the loading
          // constructor reads.
          Int32 size = (Int32)stat.cbSize;
          Byte[] bytes = new Byte[size];

          // Writes the 4-byte length prefix before the data; the BinaryWriter is not disposed, so
          // the caller's stream stays open.
          new BinaryWriter(stream).Write(size);

          Int32 totalRead = 0;

          unsafe
          {
            fixed (byte* pv = &bytes[0])
            {
              while (totalRead < size && HResults.Succeeded(hResult))
              {
                UInt32 numBytesRead;

                // Each ReadAt fills the buffer from its start with up to the remaining count from
                // offset totalRead, and exactly the bytes returned are copied to the stream
                // straight away.
                hResult = m_lockBytes.ReadAt(totalRead, (void*)(pv),
                  size - totalRead, out numBytesRead);

                if (HResults.Succeeded(hResult))
                {
                  totalRead += (Int32)numBytesRead;
                  stream.Write(bytes, 0, (Int32)numBytesRead);
                }
              }
            }
          }

          if (HResults.Succeeded(hResult))
          {
            result = true;
          }
        }

        // Called whether or not the copy succeeded, so the object gets m_storage back and leaves
        // the hands-off state before Save returns.
        m_persistStorage.SaveCompleted(m_storage);
      }

      return result;
    }

    #endregion

    #region Public Static Methods
    /// <summary>
    /// Creates a storage object.
    /// </summary>
    /// <returns>The storage</returns>
    /// <exception cref="Exception"></exception>
    public static Object Create()
    {
      UnsafeNativeMethods.IStorage root = null;

      using (PreventReentrancy prevent = new PreventReentrancy())
      {
        // With a null name, StgCreateDocfile creates a temporary compound file with a unique name;
        // the HRESULT is not checked, and a null root is what signals failure.
        UnsafeNativeMethods.StgCreateDocfile(null,
          (UInt32)(STGM.CREATE | STGM.READWRITE | STGM.SHARE_EXCLUSIVE),
          0, out root);

        if (root == null)
        {
          throw new Exception("Failed to create temporary storage file");
        }
      }

      // The caller receives the IStorage as an Object and owns that COM reference.
      return root;
    }

    /// <summary>
    /// Creates the storage on the file.
    /// </summary>
    /// <param name="file">The file.</param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static Object Create(String file)
    {
      UnsafeNativeMethods.IStorage root = null;

      using (PreventReentrancy prevent = new PreventReentrancy())
      {
        // CREATE replaces any existing file at that path.
        UnsafeNativeMethods.StgCreateDocfile(file,
          (UInt32)(STGM.CREATE | STGM.READWRITE | STGM.SHARE_EXCLUSIVE),
          0, out root);

        if (root == null)
        {
          throw new Exception(String.Format("Failed to create storage using {0}", file));
        }
      }

      return root;
    }
    #endregion

    #region Private Fields
    /// <summary>
    /// The HGlobal-backed byte array that holds the compound file image; both constructors create
    /// it, and Save reads it back.
    /// </summary>
    private UnsafeNativeMethods.ILockBytes m_lockBytes;
    /// <summary>
    /// The wrapped object's persistence interface, set only after its storage was initialised or
    /// loaded.
    /// </summary>
    private IPersistStorage m_persistStorage;
    /// <summary>
    /// The root compound file opened on m_lockBytes and handed to m_persistStorage.
    /// </summary>
    private UnsafeNativeMethods.IStorage m_storage;
    #endregion

    #region UnsafeNativeMethods
    /// <summary>
    /// Declares the platform calls and COM interface layouts used by Storage; calls return raw
    /// HRESULTs as UInt32.
    /// </summary>
    internal class UnsafeNativeMethods
    {
      /// <summary>
      /// SetLastError records the Win32 error code for Marshal.GetLastWin32Error, while the
      /// function also reports its result as an HRESULT.
      /// </summary>
      [DllImport("Ole32.dll", SetLastError = true)]
      public static extern UInt32 StgCreateDocfile(
       [In, MarshalAs(UnmanagedType.LPWStr)] String strFilename,
       [In, MarshalAs(UnmanagedType.U4)] UInt32 nFlags,
       [In, MarshalAs(UnmanagedType.U4)] UInt32 nReserved,
       [MarshalAs(UnmanagedType.Interface)] out UnsafeNativeMethods.IStorage ppStg);

      /// <summary>
      /// Creates a new compound file over an existing ILockBytes; the blank-storage constructor
      /// uses it.
      /// </summary>
      [DllImport("ole32.dll")]
      public static extern UInt32 StgCreateDocfileOnILockBytes(
       [In, MarshalAs(UnmanagedType.Interface)] UnsafeNativeMethods.ILockBytes plkbyt,
       [In, MarshalAs(UnmanagedType.U4)] UInt32 grfMode,
       [In, MarshalAs(UnmanagedType.U4)] UInt32 reserved,
       [MarshalAs(UnmanagedType.Interface)] out UnsafeNativeMethods.IStorage ppStg);

      [DllImport("ole32.dll")]
      public static extern UInt32 CreateILockBytesOnHGlobal(
        IntPtr hGlobal,
       [In, MarshalAs(UnmanagedType.Bool)] Boolean fDeleteOnRelease,
       [MarshalAs(UnmanagedType.Interface)] out UnsafeNativeMethods.ILockBytes ppLockBytes);

      /// <summary>
      /// Opens a compound file image already present in an ILockBytes; the loading constructor uses
      /// it.
      /// </summary>
      [DllImport("ole32.dll")]
      public static extern UInt32 StgOpenStorageOnILockBytes(
       [In, MarshalAs(UnmanagedType.Interface)] UnsafeNativeMethods.ILockBytes plkbyt,
       [In, MarshalAs(UnmanagedType.Interface)] Object pStgPriority,
       [In, MarshalAs(UnmanagedType.U4)] UInt32 grfMode,
       [In, MarshalAs(UnmanagedType.U4)] UInt32 snbEnclude,
       [In, MarshalAs(UnmanagedType.U4)] UInt32 reserved,
       [MarshalAs(UnmanagedType.Interface)] out UnsafeNativeMethods.IStorage ppStg);

      /// <summary>
      /// Overload taking Int32 flags instead of UInt32, bound to the same ole32 export.
      /// </summary>
      [DllImport("ole32.dll")]
      public static extern UInt32 StgCreateDocfileOnILockBytes(
        [In, MarshalAs(UnmanagedType.Interface)] UnsafeNativeMethods.ILockBytes plkbyt,
        [In, MarshalAs(UnmanagedType.U4)] Int32 grfMode,
        [In, MarshalAs(UnmanagedType.U4)] Int32 reserved,
        [MarshalAs(UnmanagedType.Interface)] out UnsafeNativeMethods.IStorage ppStg);

      /// <summary>
      /// Returns the HGlobal handle behind an ILockBytes made by CreateILockBytesOnHGlobal.
      /// </summary>
      [DllImport("ole32.dll")]
      public static extern UInt32 GetHGlobalFromILockBytes([In, MarshalAs(UnmanagedType.Interface)]
											UnsafeNativeMethods.ILockBytes pLkbyt, out IntPtr phglobal);

      /// <summary>
      /// GlobalLock yields a pointer to an HGlobal's memory, and GlobalUnlock releases that lock,
      /// so each lock must be paired with an unlock.
      /// </summary>
      [DllImport("kernel32.dll")]
      public static extern IntPtr GlobalLock(IntPtr handle);

      [DllImport("kernel32.dll")]
      public static extern Boolean GlobalUnlock(IntPtr handle);

      /// <summary>
      /// PreserveSig makes each member return its HRESULT as UInt32 instead of throwing; the
      /// members must stay in native vtable order, because COM dispatches by slot position, not by
      /// name.
      /// </summary>
      [ComImport, Guid("0000000A-0000-0000-C000-000000000046"),
      InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
      public interface ILockBytes
      {
        /// <summary>
        /// pv must point to pinned memory of at least cb bytes; pcbRead reports how many bytes were
        /// actually copied.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        unsafe UInt32 ReadAt(
          [In, MarshalAs(UnmanagedType.U8)] Int64 ulOffset,
          [Out]  void * pv,
          [In, MarshalAs(UnmanagedType.U4)] Int32 cb,
          [MarshalAs(UnmanagedType.U4)] out UInt32 pcbRead);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        unsafe UInt32 WriteAt(
          [In, MarshalAs(UnmanagedType.U8)] Int64 ulOffset,
          void* pv,
          [In, MarshalAs(UnmanagedType.U4)] Int32 cb,
          [MarshalAs(UnmanagedType.U4)] out UInt32 pcbWritten);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 Flush();

        /// <summary>
        /// The loading constructor uses this to size the image to the prefix length before writing.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 SetSize([In, MarshalAs(UnmanagedType.U8)] Int64 cb);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 LockRegion(
          [In, MarshalAs(UnmanagedType.U8)] Int64 libOffset,
          [In, MarshalAs(UnmanagedType.U8)] Int64 cb,
          [In, MarshalAs(UnmanagedType.U4)] Int32 dwLockType);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 UnlockRegion(
          [In, MarshalAs(UnmanagedType.U8)] Int64 libOffset,
          [In, MarshalAs(UnmanagedType.U8)] Int64 cb,
          [In, MarshalAs(UnmanagedType.U4)] Int32 dwLockType);

        /// <summary>
        /// Save uses this to read the image size from cbSize.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 Stat(
          out STATSTG pstatstg,
          [In, MarshalAs(UnmanagedType.U4)] Int32 grfStatFlag);
      }

      /// <summary>
      /// Slot order matters here as for ILockBytes; Storage calls only Commit directly, and the
      /// other members keep the later slots aligned.
      /// </summary>
      [ComImport(), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), 
      Guid("0000000B-0000-0000-C000-000000000046")]
      public interface IStorage
      {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Object CreateStream(
          [In, MarshalAs(UnmanagedType.BStr)] String pwcsName,
          [In, MarshalAs(UnmanagedType.U4)] Int32 grfMode,
          [In, MarshalAs(UnmanagedType.U4)] Int32 reserved1,
          [In, MarshalAs(UnmanagedType.U4)] Int32 reserved2);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 OpenStream(
          [In, MarshalAs(UnmanagedType.BStr)] String pwcsName,
          IntPtr reserved1,
          [In, MarshalAs(UnmanagedType.U4)] Int32 grfMode,
          [In, MarshalAs(UnmanagedType.U4)] Int32 reserved2,
          [MarshalAs(UnmanagedType.Interface)] out Object ppStm);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 CreateStorage(
          [In, MarshalAs(UnmanagedType.BStr)] String pwcsName,
          [In, MarshalAs(UnmanagedType.U4)] Int32 grfMode,
          [In, MarshalAs(UnmanagedType.U4)] Int32 reserved1,
          [In, MarshalAs(UnmanagedType.U4)] Int32 reserved2,
          [MarshalAs(UnmanagedType.Interface)] out UnsafeNativeMethods.IStorage ppStg);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 OpenStorage(
          [In, MarshalAs(UnmanagedType.BStr)] String pwcsName,
          IntPtr pstgPriority,
          [In, MarshalAs(UnmanagedType.U4)] Int32 grfMode,
          IntPtr snbExclude,
          [In, MarshalAs(UnmanagedType.U4)] Int32 reserved,
          [MarshalAs(UnmanagedType.Interface)] out UnsafeNativeMethods.IStorage ppStg);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 CopyTo(
          Int32 ciidExclude,
          [In, MarshalAs(UnmanagedType.LPArray)] Guid[] pIIDExclude,
          IntPtr snbExclude,
          [In, MarshalAs(UnmanagedType.Interface)] UnsafeNativeMethods.IStorage stgDest);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 MoveElementTo(
          [In, MarshalAs(UnmanagedType.BStr)] String pwcsName,
          [In, MarshalAs(UnmanagedType.Interface)] UnsafeNativeMethods.IStorage stgDest,
          [In, MarshalAs(UnmanagedType.BStr)] String pwcsNewName,
          [In, MarshalAs(UnmanagedType.U4)] Int32 grfFlags);

        /// <summary>
        /// Save passes 0, the default commit flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 Commit(Int32 grfCommitFlags);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 Revert();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 EnumElements(
          [In, MarshalAs(UnmanagedType.U4)] Int32 reserved1, IntPtr reserved2,
          [In, MarshalAs(UnmanagedType.U4)] Int32 reserved3, 
          [MarshalAs(UnmanagedType.Interface)] out Object ppVal);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 DestroyElement([In, MarshalAs(UnmanagedType.BStr)] String pwcsName);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 RenameElement(
          [In, MarshalAs(UnmanagedType.BStr)] String pwcsOldName,
          [In, MarshalAs(UnmanagedType.BStr)] String pwcsNewName);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 SetElementTimes(
          [In, MarshalAs(UnmanagedType.BStr)] String pwcsName,
          [In] FILETIME pctime,
          [In] FILETIME patime,
          [In] FILETIME pmtime);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 SetClass([In] ref Guid clsid);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 SetStateBits(Int32 grfStateBits, Int32 grfMask);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UInt32 Stat(out STATSTG pStatStg, Int32 grfStatFlag);
      }
    }
    #endregion
  }
}
