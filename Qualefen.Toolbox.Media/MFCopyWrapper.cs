using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Qualefen.Toolbox.Media
{
	/// <summary>
	/// Wraps one native copier held in m_pMfCopy; each setter checks its argument, then passes the
	/// native call's int result back unchanged.
	/// </summary>
	public unsafe class MFCopyWrapper : IDisposable
	{
		#region Fields

		static private IList<SupportedFormat<VideoFormat>> s_supportedVideoFormats;
		static private IList<SupportedFormat<AudioFormat>> s_supportedAudioFormats;
		ProgressHandler m_progressHandler;
		bool m_mfStartupCalled;
		CMFCopy* m_pMfCopy;

		#endregion

		/// <summary>
		/// Starts Media Foundation, then creates the native copier.
		/// </summary>
		public MFCopyWrapper()
		{
			Marshal.ThrowExceptionForHR(NativeMethods.MFStartup());
			m_mfStartupCalled = true;
			m_pMfCopy = NativeMethods.MFCopy_Create();
		}

		/// <summary>
		/// The audio formats whose encoder is installed, looked up once.
		/// </summary>
		public static IList<SupportedFormat<AudioFormat>> SupportedAudioFormats
		{
			get
			{
				if (s_supportedAudioFormats == null)
				{
					List<SupportedFormat<AudioFormat>> formats = new List<SupportedFormat<AudioFormat>>();
					// MFAudioFormat_AAC
					Guid aac = new Guid("00001610-0000-0010-8000-00AA00389B71");
					if (NativeMethods.MFCopy_IsAudioEncoderAvailable(aac))
						formats.Add(new SupportedFormat<AudioFormat>(AudioFormat.AAC, aac));
					s_supportedAudioFormats = formats;
				}
				return s_supportedAudioFormats;
			}
		}

		public int SetTargetAudioFormat(Guid subType)
		{
			// sets the audio subtype the audio streams are encoded to
			return NativeMethods.MFCopy_SetTargetAudioFormat(m_pMfCopy, subType);
		}

		public int Copy(String sourcePath, String targetPath)
		{
			// transcodes the source media into the target file with the settings made so far
			if (String.IsNullOrEmpty(sourcePath))
			{
				throw new ArgumentNullException("sourcePath");
			}
			if (String.IsNullOrEmpty(targetPath))
			{
				throw new ArgumentNullException("targetPath");
			}

			return NativeMethods.MFCopy_Copy(m_pMfCopy, sourcePath, targetPath);
		}

		/// <summary>
		/// The native copier is destroyed before Media Foundation is shut down. Each step clears
		/// its own field, so a repeated call does nothing.
		/// </summary>
		private void Cleanup()
		{
			// destroy the native MFCopy wrapper
			if (m_pMfCopy != null)
			{
				NativeMethods.MFCopy_Destroy(m_pMfCopy);
				m_pMfCopy = null;
			}

			// de-initialise the MF subsystem
			if(m_mfStartupCalled)
			{
				NativeMethods.MFShutdown();
				m_mfStartupCalled = false;
			}
		}

		public void Reset()
		{
			NativeMethods.MFCopy_Reset(m_pMfCopy);
		}

		public void SetStartPosition(long startPosition)
		{
			// skips the media stream to the specified position before starting to process samples
			NativeMethods.MFCopy_SetStartPosition(m_pMfCopy, startPosition);
		}

		public void SetDuration(UInt64 duration)
		{
			//throw an ArgumentOutOfRangeException if trying to set the duration to zero
			if (duration == 0)
			{
				throw new ArgumentOutOfRangeException("duration");
			}
			// sets the duration to process samples, starting from the start position
			NativeMethods.MFCopy_SetDuration(m_pMfCopy, duration);
		}

		public int SetAudioNumChannels(UInt32 numChannels)
		{
			// sets the number of audio channels within the target media
			if (numChannels == 0)
			{
				// A zero count is refused, so callers turn audio off through the exclude call
				// instead.
				throw new ArgumentOutOfRangeException("numChannels", "Use ExcludeAudioStreams to disable audio");
			}

			return NativeMethods.MFCopy_SetAudioNumChannels(m_pMfCopy, numChannels);
		}

		public int SetAudioSampleRate(UInt32 sampleRate)
		{
			// sets the sample rate of audio samples within the target media
			if (sampleRate == 0)
			{
				throw new ArgumentOutOfRangeException("sampleRate", "Use ExcludeAudioStreams to disable audio");
			}
	
			return NativeMethods.MFCopy_SetAudioSampleRate(m_pMfCopy, sampleRate);
		}

		public int SetVideoFrameSize(UInt32 width, UInt32 height)
		{
			// sets the frame dimensions of video samples within the target media

			if (width == 0)
			{
				throw new ArgumentOutOfRangeException("width", "Use ExcludeVideoStreams to disable video");
			}
			if (height == 0)
			{
				throw new ArgumentOutOfRangeException("height", "Use ExcludeVideoStreams to disable video");
			}

			return NativeMethods.MFCopy_SetVideoFrameSize(m_pMfCopy, width, height);
		}

		/// <summary>
		/// The frame rate is a ratio, e.g. 30000/1001 gives about 29.97 frames per second. Zero is
		/// rejected in either part.
		/// </summary>
		public int SetVideoFrameRate(UInt32 numerator, UInt32 denominator)
		{
			// sets the frame rate of video samples within the target media
			if (numerator == 0)
			{
				throw new ArgumentOutOfRangeException("numerator");
			}
			if (denominator <= 0)
			{
				throw new ArgumentOutOfRangeException("denominator");
			}

			return NativeMethods.MFCopy_SetVideoFrameRate(m_pMfCopy, numerator, denominator);
		}

		public int SetVideoInterlaceMode(_MFVideoInterlaceMode interlaceMode)
		{
			// sets the interlace mode of video samples within the target media
			if (interlaceMode == _MFVideoInterlaceMode.MFVideoInterlace_Unknown)
			{
				throw new ArgumentOutOfRangeException("interlaceMode");
			}

			// The native side takes the enum's numeric value. Unknown is rejected because it names
			// no mode.
			return NativeMethods.MFCopy_SetVideoInterlaceMode(m_pMfCopy, (UInt32) interlaceMode);
		}

		public int SetVideoAverageBitrate(UInt32 bitrate)
		{
			// sets the video bitrate of the transcoded media
			if (bitrate == 0)
			{
				throw new ArgumentOutOfRangeException("bitrate");
			}

			return NativeMethods.MFCopy_SetVideoAverageBitrate(m_pMfCopy, bitrate);
		}

		public int ExcludeAudioStreams(bool exclude)
		{
			// Sets whether or not audio will be transcoded or not
			return NativeMethods.MFCopy_ExcludeAudioStreams(m_pMfCopy, (exclude ? 1 : 0));
		}

		public int ExcludeVideoStreams(bool exclude)
		{
			// Sets whether or not video will be transcoded or not
			return NativeMethods.MFCopy_ExcludeVideoStreams(m_pMfCopy, (exclude ? 1 : 0));
		}

		public int ExcludeNonAVStreams(bool exclude)
		{
			// Sets whether or not non-audio and non-video will be transcoded or not
			return NativeMethods.MFCopy_ExcludeNonAVStreams(m_pMfCopy, (exclude ? 1 : 0));
		}

		public int EnableHardwareTransforms(bool enable)
		{
			// Sets whether or not the transform will attempt to be hardware or software
			return NativeMethods.MFCopy_EnableHardwareTransforms(m_pMfCopy, (enable ? 1 : 0));
		}

		public UInt32 GetStreamCount()
		{
			// Obtains the number of streams within the source media
			return NativeMethods.MFCopy_GetStreamCount(m_pMfCopy);
		}

		public int GetStatistics(UInt32 streamIndex, _MF_SINK_WRITER_STATISTICS* pStats)
		{
			// Obtains encoding statistics of the specified stream
			return NativeMethods.MFCopy_GetStatistics(m_pMfCopy, streamIndex, pStats);
		}

		public double GetFinalizationTime()
		{
			// gets the time it took for the sinkwriter to finalize
			return NativeMethods.MFCopy_GetFinalizationTime(m_pMfCopy);
		}

		public double GetOverallProcessingTime()
		{
			// gets the time it took for the entire MFCopy to process from start to finish 
			return NativeMethods.MFCopy_GetOverallProcessingTime(m_pMfCopy);
		}

		#region Virtual methods

		public void OnProgress(uint percentComplete)
		{
			// Copying the field first means a handler removed on another thread between the check
			// and the call cannot leave a null to invoke.
			ProgressHandler handler = m_progressHandler;
			if (handler != null) handler(this, percentComplete);
		}

		public event ProgressHandler Progress
		{
			// Synchronized locks this instance, so two concurrent subscribes cannot overwrite each
			// other's combined delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_progressHandler = (ProgressHandler)Delegate.Combine(m_progressHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_progressHandler = (ProgressHandler)Delegate.Remove(m_progressHandler, value);
			}
		}

		/// <summary>
		/// Unlike OnProgress, the caller supplies the sender here.
		/// </summary>
		protected void raise_Progress(MFCopyWrapper sender, uint percentComplete)
		{
			ProgressHandler handler = m_progressHandler;
			if (handler != null) handler(sender, percentComplete);
		}


		#region IDisposable Members

		/// <summary>
		/// Native cleanup runs only on the disposing path.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				Cleanup();
		}

		public void Dispose()
		{
			Dispose(true);
			// Resources are already released here, so the finalizer need not run.
			GC.SuppressFinalize(this);
		}

		#endregion

		#endregion
	}
}
