// Stand-in for the native half of Qualefen.Toolbox.Media (compiled into that assembly, see Qualefen.Toolbox.Media's
// project file): the Media Foundation copier CMFCopy that MFCopyWrapper drives. Media Foundation
// and the lost copier cannot be had here: the copier keeps the settings it is given, finds no
// installed encoder and transcodes nothing; Copy writes no file and answers E_NOTIMPL.
using System;
using System.Runtime.InteropServices;

namespace Qualefen.Toolbox.Media
{
	/// <summary>
	/// Stand-in for the native copier: the settings made through the wrapper.
	/// </summary>
	internal struct CMFCopy
	{
		public long StartPosition;
		public ulong Duration;
		public uint AudioNumChannels;
		public uint AudioSampleRate;
		public uint VideoWidth;
		public uint VideoHeight;
		public uint VideoFrameRateNumerator;
		public uint VideoFrameRateDenominator;
		public uint VideoInterlaceMode;
		public uint VideoAverageBitrate;
		public Guid TargetAudioFormat;
		public int ExcludeAudio;
		public int ExcludeVideo;
		public int ExcludeNonAV;
		public int HardwareTransforms;
	}

	/// <summary>
	/// Media Foundation's MFVideoInterlaceMode.
	/// </summary>
	public enum _MFVideoInterlaceMode
	{
		MFVideoInterlace_Unknown = 0,
		MFVideoInterlace_Progressive = 2,
		MFVideoInterlace_FieldInterleavedUpperFirst = 3,
		MFVideoInterlace_FieldInterleavedLowerFirst = 4,
		MFVideoInterlace_FieldSingleUpper = 5,
		MFVideoInterlace_FieldSingleLower = 6,
		MFVideoInterlace_MixedInterlaceOrProgressive = 7,
	}

	/// <summary>
	/// Media Foundation's MF_SINK_WRITER_STATISTICS.
	/// </summary>
	public struct _MF_SINK_WRITER_STATISTICS
	{
		public uint cb;
		public long llLastTimestampReceived;
		public long llLastTimestampEncoded;
		public long llLastTimestampProcessed;
		public long llLastStreamTickReceived;
		public long llLastSinkSampleRequest;
		public ulong qwNumSamplesReceived;
		public ulong qwNumSamplesEncoded;
		public ulong qwNumSamplesProcessed;
		public ulong qwNumStreamTicksReceived;
		public uint dwByteCountQueued;
		public ulong qwByteCountProcessed;
		public uint dwNumOutstandingSinkSampleRequests;
		public uint dwAverageSampleRateReceived;
		public uint dwAverageSampleRateEncoded;
		public uint dwAverageSampleRateProcessed;
	}

	/// <summary>
	/// Stand-in for the native functions of the copier and of Media Foundation.
	/// </summary>
	internal static unsafe class NativeMethods
	{
		private const int S_OK = 0;
		private const int E_NOTIMPL = unchecked((int)0x80004001);

		public static int MFStartup() { return S_OK; }
		public static void MFShutdown() { }

		public static CMFCopy* MFCopy_Create()
		{
			CMFCopy* copy = (CMFCopy*)Marshal.AllocHGlobal(sizeof(CMFCopy));
			*copy = new CMFCopy();
			return copy;
		}

		public static void MFCopy_Destroy(CMFCopy* copy) { Marshal.FreeHGlobal((IntPtr)copy); }

		public static void MFCopy_Reset(CMFCopy* copy) { *copy = new CMFCopy(); }

		/// <summary>No encoder is installed here.</summary>
		public static bool MFCopy_IsAudioEncoderAvailable(Guid subType) { return false; }

		public static void MFCopy_SetStartPosition(CMFCopy* copy, long startPosition) { copy->StartPosition = startPosition; }
		public static void MFCopy_SetDuration(CMFCopy* copy, ulong duration) { copy->Duration = duration; }
		public static int MFCopy_SetAudioNumChannels(CMFCopy* copy, uint numChannels) { copy->AudioNumChannels = numChannels; return S_OK; }
		public static int MFCopy_SetAudioSampleRate(CMFCopy* copy, uint sampleRate) { copy->AudioSampleRate = sampleRate; return S_OK; }
		public static int MFCopy_SetVideoFrameSize(CMFCopy* copy, uint width, uint height) { copy->VideoWidth = width; copy->VideoHeight = height; return S_OK; }
		public static int MFCopy_SetVideoFrameRate(CMFCopy* copy, uint numerator, uint denominator) { copy->VideoFrameRateNumerator = numerator; copy->VideoFrameRateDenominator = denominator; return S_OK; }
		public static int MFCopy_SetVideoInterlaceMode(CMFCopy* copy, uint interlaceMode) { copy->VideoInterlaceMode = interlaceMode; return S_OK; }
		public static int MFCopy_SetVideoAverageBitrate(CMFCopy* copy, uint bitrate) { copy->VideoAverageBitrate = bitrate; return S_OK; }
		public static int MFCopy_SetTargetAudioFormat(CMFCopy* copy, Guid subType) { copy->TargetAudioFormat = subType; return S_OK; }
		public static int MFCopy_ExcludeAudioStreams(CMFCopy* copy, int exclude) { copy->ExcludeAudio = exclude; return S_OK; }
		public static int MFCopy_ExcludeVideoStreams(CMFCopy* copy, int exclude) { copy->ExcludeVideo = exclude; return S_OK; }
		public static int MFCopy_ExcludeNonAVStreams(CMFCopy* copy, int exclude) { copy->ExcludeNonAV = exclude; return S_OK; }
		public static int MFCopy_EnableHardwareTransforms(CMFCopy* copy, int enable) { copy->HardwareTransforms = enable; return S_OK; }

		/// <summary>No source is opened, so there are no streams.</summary>
		public static uint MFCopy_GetStreamCount(CMFCopy* copy) { return 0; }

		/// <summary>Nothing was written: every count is zero.</summary>
		public static int MFCopy_GetStatistics(CMFCopy* copy, uint streamIndex, _MF_SINK_WRITER_STATISTICS* pStats)
		{
			*pStats = new _MF_SINK_WRITER_STATISTICS { cb = (uint)sizeof(_MF_SINK_WRITER_STATISTICS) };
			return S_OK;
		}

		public static double MFCopy_GetFinalizationTime(CMFCopy* copy) { return 0; }
		public static double MFCopy_GetOverallProcessingTime(CMFCopy* copy) { return 0; }

		/// <summary>There is no Media Foundation to transcode with: no file is written.</summary>
		public static int MFCopy_Copy(CMFCopy* copy, string sourcePath, string targetPath) { return E_NOTIMPL; }
	}
}
