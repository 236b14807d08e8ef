/*
 * Builds offload-specific exceptions for a few HRESULTs and hands every other code to
 * ErrorHandler.GetExceptionForHResult. The one-argument overload treats only MissingEvents as
 * special. The overload with three time references covers incomplete data, short samples and
 * decompression failures, and passes those times on to the exception. Both overloads keep hr in
 * the exception they return.
 */
using System;

namespace DordaVio.DataAccess
{
    internal class OffloadErrorHandler
    {
        public static Exception GetExceptionForHResult(int hr)
        {
            string message;

            switch ((HResult)hr)
            {
                default:
                    message = null;
                    break;
                // MissingEvents becomes a CorruptOffloadDataAccessException here. ErrorHandler
                // would give it the same text, but only as a plain DataAccessException.
                case HResult.MissingEvents:
                    message = "Detected missing events.";
                    break;
            }

            Exception e;
            if (message != null)
            {
                e = new CorruptOffloadDataAccessException(message, hr);
            }
            else
            {
                e = ErrorHandler.GetExceptionForHResult(hr);
            }

            return e;
        }

        /// <summary>
        /// The three times are passed by reference to the exception constructor; this method
        /// neither reads nor changes them. MissingEvents is not listed here, so in this overload it
        /// goes to ErrorHandler.
        /// </summary>
        public static Exception GetExceptionForHResult(int hr, ref long startTime, ref long firstErrorTime, ref long estimatedEndTime)
        {
            string message;

            switch ((HResult)hr)
            {
                default:
                    message = null;
                    break;
                case HResult.EIncompleteData:
                    message = "The data file is incomplete.";
                    break;
                case HResult.SampleDataTooShort:
                    message = "Insufficient data in channel sample.";
                    break;
                case HResult.DecompBlockFailed:
                    message = "Failed to decompress data block.";
                    break;
                case HResult.DecompModeUnknown:
                    message = "Unknown compression mode.";
                    break;
                case HResult.DecompChecksumError:
                    message = "Checksum error.";
                    break;
                case HResult.DecompDataOverflow:
                    message = "Insufficient data in block.";
                    break;
                case HResult.DecompHeaderInvalid:
                    message = "Unrecognized block header format.";
                    break;
                case HResult.DecompHeaderTooShort:
                    message = "Insufficient data in block header.";
                    break;
            }

            Exception e;
            // These messages repeat ErrorHandler's text for the same codes; only the exception
            // type and the attached times differ.
            if (message != null)
            {
                e = new CorruptChannelOffloadDataAccessException(message, ref startTime, ref firstErrorTime, ref estimatedEndTime, hr);

            }
            else
            {
                e = ErrorHandler.GetExceptionForHResult(hr);
            }

            return e;
        }

        private OffloadErrorHandler()
        {
        }
    }
}
