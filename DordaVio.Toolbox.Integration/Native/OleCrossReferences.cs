namespace DordaVio.Toolbox.Integration.Native {


	#region Common TbxRoot Interfaces and Data Definitions

	internal enum OrderingMode
	{
		omGrouped,
		omFlat
	}
	/// <summary>
	/// Numbering starts at 1, so default(TAutoupdateAction), which is 0, is not a defined action.
	/// </summary>
	internal enum TAutoupdateAction
	{
		auAdd = 1,
		auReplace
	}
	/// <summary>
	/// The host sees this struct's fields in declaration order. Reordering or retyping a field
	/// changes the native layout, which must match on both sides.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("0946A2A3-A9C5-439D-A3B8-90BA3DD75115")]
	internal struct TbxFavorite
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public string strName;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public string strURL;
	};

	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("17EE713D-6059-41ce-BF16-D2B6B88437AB")]
	internal struct TbxFileType
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public string strFileExtension;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public string strTypeDescription;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public string strTypeGUID;
	};

	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("9D2F975C-44E1-4a41-8CFF-DE4855258DF6")]
	internal struct TbxProperty
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public string strName;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		public object objValue;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)]
		public bool bReadOnly;
	};

	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("1FA6CF83-0129-4a2b-8299-5F480C4A10D4")]
	internal struct TbxTriple
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public string strX;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public string strY;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public string strZ;
	};

	/// <summary>
	/// This struct has four 4 byte integers in sequence, 16 bytes in all. TBX_RECT uses the same
	/// layout, so the two can be converted field by field.
	/// </summary>
	internal struct RECT
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int left;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int top;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int right;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int bottom;
	};

#if OLE_STRUCT_COPIES
	// STATDATA and STGMEDIUM stand twice; the copies in Interop.OleAll.cs, which IAdviseSink uses, are built.
	/// <summary>
	/// pAdvSink holds a COM interface reference as a managed object, so this struct is not
	/// blittable and interop marshals it.
	/// </summary>
	internal struct STATDATA
	{
		public FORMATETC formatetc;
		public uint grfAdvf;
		public IAdviseSink pAdvSink;
		public uint dwConnection;
	};

	/// <summary>
	/// unionmember carries whichever handle or pointer tymed selects. A zero-pointer pUnkForRelease
	/// has a different meaning from a non-zero one when the medium is released, so this field must
	/// be kept when the struct is copied.
	/// </summary>
	internal struct STGMEDIUM
	{
		public int tymed;
		public System.IntPtr unionmember;
		public System.IntPtr pUnkForRelease;
	};
#endif
	#endregion

	#region TaskGraph Interfaces and Definitions


	internal enum TimeRegionModeEnum
	{
		tbxUseOutingTimeRegion,
		tbxUseDataSelectionTimeRegion

	};


	#endregion

	#region MapView Interfaces and Definitions
	/// <summary>
	/// Numbering starts at 1, so a zero value matches no member. The remaining members follow as 2,
	/// 3 and 4.
	/// </summary>
	internal enum TDefaultTimeRegion
	{
		trUnchanged = 1,
		trLastRegion,
		trDefaultRegion,
		trEntireOuting
	}
	/// <summary>
	/// Each member is a separate bit, so several can be combined with bitwise OR. For example,
	/// tconfName | tconfDescription gives 0x18, and a flag is tested with (value &amp; flag) != 0.
	/// </summary>
	internal enum TConfigureFlags
	{
		tconfRemove=  0x00000001,
		tconfNew=  0x00000002,
		tconfDatum=  0x00000004,
		tconfName=  0x00000008,
		tconfDescription=  0x00000010,
		tconfTaskColour=  0x00000020,
		tconfAutoupdate=  0x00000040,
	};

	/// <summary>
	/// The sign gives the direction and the size gives the speed step. Backward rates run from -5
	/// up to -1 and forward rates from 1 up to 5, so dprBWHalf is -1 and dprFWHalf is 1. No member
	/// has the value 0, so a default-initialised PlaybackRate holds no valid rate.
	/// </summary>
	internal enum PlaybackRate
	{
		/// <summary>
		/// The members that follow count up from -5, so inserting a member here shifts every
		/// backward value after it.
		/// </summary>
		dprBWEightTimes = -5,
		dprBWFourTimes,
		dprBWTwoTimes,
		dprBWRealtime,
		dprBWHalf,
		/// <summary>
		/// This explicit 1 restarts the count and skips 0. Without it dprFWHalf would continue from
		/// dprBWHalf and be 0.
		/// </summary>
		dprFWHalf= 1,
		dprFWRealtime,
		dprFWTwoTimes,
		dprFWFourTimes,
		dprFWEightTimes
	};

	internal enum PlaybackState
	{
		psPlaying,
		psStopped,
		psPaused

	};

	internal enum PlaybackMode
	{
		playbackTime,
		playbackDistance
	};

	internal enum ZoomType
	{
		tbxTimeZoom,
		tbxDistanceZoom
	};

	/// <summary>
	/// Interface ordinal matters here: with ComImport and InterfaceIsIUnknown, each method maps to
	/// a vtable slot in declaration order after the IUnknown methods. Reordering, inserting or
	/// removing a member shifts every later slot and makes calls land on the wrong native method.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown), System.Runtime.InteropServices.Guid("8DCC91CF-7399-4404-B265-3D6563E75A6C"), System.Runtime.InteropServices.ComVisible(true)]
	internal interface ITbxZoomStack6
	{
		/// <summary>
		/// Every member uses PreserveSig, so a failing HRESULT comes back as the return value
		/// instead of an exception. Callers must test it themselves. Because it is marshalled as
		/// U4, failure codes show up as values of 0x80000000 or more rather than as negative
		/// numbers.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint put_Task([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITbxTask task);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint get_Task([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out ITbxTask task);
		/// <summary>
		/// Time positions and spans are Int64 values, while distance positions and spans are
		/// doubles. The two zoom types therefore cannot share one accessor.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint get_TimeZoomStart([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I8)] out System.Int64 nStart);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint get_TimeZoomEnd([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I8)] out System.Int64 nEnd);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint get_DistanceZoomStart([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)] out System.Double dStart);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint get_DistanceZoomEnd([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)] out System.Double dEnd);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint get_IsZoomed([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)] out bool bZoomed);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint get_ZoomType([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] out ZoomType type);
		/// <summary>
		/// Both ends are passed by value as Int64. The native side decides how an inverted range or
		/// an empty range, such as nStart equal to nEnd, is treated.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint PushTimeZoom([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I8)] System.Int64 nStart, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I8)] System.Int64 nEnd);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint PushDistanceZoom([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)] System.Double sStart, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)] System.Double dEnd);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint PopZoom();
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint PopAllZooms();
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint SetCurrentTimeZoom([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I8)] System.Int64 nStart, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I8)] System.Int64 nEnd);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint SetCurrentDistanceZoom([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)] System.Double sStart, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)] System.Double dEnd);
		/// <summary>
		/// The clone is returned as the base ITbxZoomStack interface. Reaching the members of this
		/// version needs a cast.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint Clone([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out ITbxZoomStack clone);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint Terminate();
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint get_CanZoom([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)] out bool bCanZoom);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint get_AlwaysAllowZooming([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)] out bool bAlwaysAllowZooming);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint put_AlwaysAllowZooming([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)] bool bAlwaysAllowZooming);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint get_TimeSpan([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I8)] out System.Int64 nTimeSpan);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint get_DistanceSpan([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)] out System.Double dDistanceSpan);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint get_LockCursor([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)] out bool bLockCursor);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint put_LockCursor([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)] bool bLockCursor);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint put_ConnectedDataSelection([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITbxDataSelection dataSelection);
		/// <summary>
		/// The limit flag and the time limit arrive together in one call, so a caller sets or
		/// clears both in a single call.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint HistoricDataLimit([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)] bool vbLimit, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I8)] System.Int64 tLimit);
	}
	/// <summary>
	/// The slot order rule for ITbxZoomStack6 applies here as well. Each callback receives the
	/// caller typed as a different zoom stack interface, so an implementation must cast to the
	/// version it needs.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown), System.Runtime.InteropServices.Guid("0BCCDF57-44ED-4014-89AA-B99A9A0EE912"), System.Runtime.InteropServices.ComVisible(true)]
	internal interface ITbxZoomStackNotifications3
	{
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint ZoomTimesChanged([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITbxZoomStack caller);			
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint Terminating([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITbxZoomStack caller);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint CanZoomChanged([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITbxZoomStack2 caller);
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		uint LockCursorChanged([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITbxZoomStack4 caller);
	}

	/// <summary>
	/// The source member is an enum sent as a 4 byte unsigned value. colBand is a managed int, but
	/// it is sent as U4, so its bit pattern crosses unchanged and a negative int shows up as a
	/// large unsigned value on the native side.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("F634187C-A155-493E-A540-DCFE63C54093")]
	internal struct TbxColorBand
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		public DordaVio.DataAnalysis.ColorSource source;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double dLowerBound;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		public int colBand;
	};
	#endregion
	#region DataPower Auto Merge
	#region old GraphDataPowerDoc.cs
	#region old DataSelCrossReferences.cs

	/// <summary>
	/// Coordinates here are 4 byte integers. TbxMapPoint and TbxGpsMapPoint carry the same x, y and
	/// d as doubles, so converting from those types truncates the fraction.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("B53F42E6-215A-47E7-A86F-00B6455713EC")]
	public struct OldMapPoint
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int x;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int y;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int d;
	};

	#endregion
	#endregion


	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("AAE4B13C-87BE-4d98-A98B-44BE47CB3450")]
	public struct TBX_RECT
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int left;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int top;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int right;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int bottom;
	};

	/// <summary>
	/// nFirstPoint and nLastPoint are 4 byte signed indices. rcLabel is embedded inline as a
	/// TBX_RECT, so this struct's native size includes all 16 bytes of that rectangle.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("EE26D071-D295-4E77-A766-71C84EAAFBA6")]
	public struct MapSegment
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int nFirstPoint;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
		public int nLastPoint;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
		public DordaVio.DataAnalysis.MapSegmentType eType;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public string strName;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public string strLabel;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		public TBX_RECT rcLabel;
	};

	#region GPS Projections

	/// <summary>
	/// This structure defines a geographical position
	/// It is an extended version of TbxMapPoint defined
	/// below with additional altitude, heading and lat/long
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("7DF86F91-2C99-4DF5-993E-D16DC1BEAAB5")]
	public struct TbxGpsMapPoint
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double x;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double y;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double z;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double d;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double altitude;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double heading;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double latitude;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double longitude;
	};

	#endregion
	/// <summary>
	/// The first four fields match the first four fields of TbxGpsMapPoint in type and order. Keep
	/// that order if either struct changes.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("ED960938-BEB0-4db2-AC1A-67FB3C0DA049")]
	public struct TbxMapPoint
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double x;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double y;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double z;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double d;
	};
	/// <summary>
	/// This struct has no Guid or ComVisible attribute, unlike the other structs in this namespace.
	/// Name is a BSTR and ExpiryDate is sent as an 8 byte double.
	/// </summary>
	public struct TbxLicensedFeature
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public string Name;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.R8)]
		public double ExpiryDate;
	};
	#endregion
}
