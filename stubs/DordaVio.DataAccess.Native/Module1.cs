// Stand-in for the native half of DordaVio.DataAccess: the native functions and structures that the
// mixed-mode assembly called. That native engine is lost; this stand-in is compiled into the same
// assembly (see DordaVio.DataAccess's project file). Functions whose data only the native engine had throw.
using System;

/// <summary>
/// Stand-in for the engine's native functions.
/// </summary>
internal static unsafe class Module1
{
    private static Exception Lost() => new NotSupportedException("The native data-access engine is not part of this build.");

    /// <summary>
    /// Path of the installed native engine binary, or null: no engine binary is installed here.
    /// </summary>
    public static char* sb() => null;

    /// <summary>
    /// Frees a buffer returned by <see cref="sb"/>, which never returns one here.
    /// </summary>
    public static void lp(void* buffer)
    {
    }

    public static int GetMaxOutingInfoTimeZoneNameLength() => throw Lost();
    public static int GetMaxOutingInfoLocationLength() => throw Lost();
    public static int GetMaxOutingInfoNameLength() => throw Lost();
    public static int GetMaxOutingInfoShortCommentLength() => throw Lost();
    public static int GetMaxOutingInfoLongCommentLength() => throw Lost();
    public static int GetMaxOutingInfoUserCommentLength() => throw Lost();
    public static int GetMaxOutingInfoSystemDetailsLength() => throw Lost();
    public static int GetMaxOutingInfoIDLength() => throw Lost();

    public static int GetLapMarkerLapNumberOffset() => throw Lost();
    public static int GetLapMarkerLapNumberSize() => throw Lost();
    public static int GetSplitMarkerSplitCodeOffset() => throw Lost();
    public static int GetSplitMarkerSplitCodeSize() => throw Lost();

    public static char* GetLapMarkerText() => throw Lost();
    public static char* GetSplitMarkerText() => throw Lost();
    public static char* GetLoggingEnabledText() => throw Lost();
    public static char* GetCarHaltText() => throw Lost();

    public static long mh(InternalRegionMarker* marker) => throw Lost();
    public static long mg(InternalRegionMarker* marker) => throw Lost();
    public static long mf(InternalRegionMarker* marker) => throw Lost();
    public static double me(InternalRegionMarker* marker) => throw Lost();
    public static int md(InternalRegionMarker* marker) => throw Lost();
    public static byte mc(InternalRegionMarker* marker) => throw Lost();

    public static long mb(InternalSplitMarker* marker) => throw Lost();
    public static long ma(InternalSplitMarker* marker) => throw Lost();
    public static long lz(InternalSplitMarker* marker) => throw Lost();
    public static double ly(InternalSplitMarker* marker) => throw Lost();
    public static byte lx(InternalSplitMarker* marker) => throw Lost();
}

/// <summary>
/// Stand-in for the native telemetry setup that <c>TelemetrySetup.GetSetup</c> hands to streams.
/// </summary>
public struct CRTTelemetrySetup
{
}

/// <summary>
/// Stand-in for the native region marker record.
/// </summary>
internal struct InternalRegionMarker
{
}

/// <summary>
/// Stand-in for the native split marker record.
/// </summary>
internal struct InternalSplitMarker
{
}

/// <summary>
/// Stand-in for the native record of an application's support of a file format.
/// </summary>
public struct FileFormatAppRecord
{
}
