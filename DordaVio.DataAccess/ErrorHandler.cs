/*
 * Turns a numeric HRESULT from the data-access layer into a .NET exception that the caller can
 * throw. GetExceptionForHResult casts the code to the HResult enumeration and picks a message. For
 * the version and lock codes it also picks a specific exception type. Codes that have text but no
 * type become a DataAccessException that carries both the text and the code. Codes whose message
 * is null go to Marshal.GetExceptionForHR instead. OffloadErrorHandler uses this method for every
 * code it does not handle itself.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DordaVio.DataAccess
{
    internal class ErrorHandler
    {
        /// <summary>
        /// Every exception built directly here keeps hr, so callers can still inspect the original
        /// code. For example, DaFileLocked gives a LockTimeoutDataAccessException, DaNoRecords
        /// gives a DataAccessException with "There are no records.", and EndOfData gives whatever
        /// Marshal.GetExceptionForHR makes of that value.
        /// </summary>
        public static Exception GetExceptionForHResult(int hr)
        {
            string message;
            // e stays null unless a case needs a specific exception type; the check after the
            // switch fills it in for all other codes.
            Exception e = null;

            // The cast does not check that hr is a defined member of the enumeration, so unknown
            // values simply reach the default case.
            switch ((HResult)hr)
            {
                // Version mismatches get FileVersionDataAccessException, a distinct type that can
                // be caught on its own. DaInvalidFormatVersion below maps to the same type and the
                // same text.
                case HResult.DaFileVersionNotSupported:
                    message = "The file format version is not supported.";
                    e = new FileVersionDataAccessException(message, hr);
                    break;
                // Both lock codes share one message and one exception type, so they can be told
                // apart only by the code stored in the exception.
                case HResult.DaFileLocked:
                case HResult.DaFileLocked2:
                    message = "The file is locked by another process.";
                    e = new LockTimeoutDataAccessException(message, hr);
                    break;
                // From here on most cases set only a message, so they end up as a plain
                // DataAccessException. The exceptions are DaInvalidFormatVersion and the cases
                // whose message is null.
                case HResult.DaFileNotFound:
                    message = "The file cannot be found.";
                    break;
                case HResult.DaNoRecords:
                    message = "There are no records.";
                    break;
                case HResult.DaIndexOutOfRange:
                    message = "The specified index is out of range.";
                    break;
                case HResult.DaUnknownId:
                    message = "The specified id is unknown.";
                    break;
                case HResult.DaFileReadOnly:
                    message = "The file is read only.";
                    break;
                case HResult.DaReadFileError:
                    message = "Unable to read the file.";
                    break;
                case HResult.DaFileAlreadyExists:
                    message = "A file with that name already exists.";
                    break;
                case HResult.DaItemAlreadyExists:
                    message = "An item with that name already exists.";
                    break;
                case HResult.DaMathChannelReadOnly:
                    message = "Data cannot be written to a math channel.";
                    break;
                case HResult.DaChannelReadOnly:
                    message = "Data cannot be written to a protected channel.";
                    break;
                case HResult.DaInvalidFile:
                    message = "The file is invalid.";
                    break;
                case HResult.DaInvalidFormatVersion:
                    message = "The file format version is not supported.";
                    e = new FileVersionDataAccessException(message, hr);
                    break;
                case HResult.DaWriteFileError:
                    message = "Unable to write to file.";
                    break;
                case HResult.InvalidTimebase:
                    message = "Aperiodic timebase does not increase monotonically.";
                    break;
                case HResult.UnknownClipId:
                    message = "The clip id is unknown.";
                    break;
                // The three licence codes each have their own text but share the
                // DataAccessException type, so a caller tells them apart by the code, not by the
                // type.
                case HResult.LicenseRequired:
                    message = "Unable to perform operation. An appropriate license is required.";
                    break;
                case HResult.NoLicenseAvailable:
                    message = "Unable to obtain appropriate license.";
                    break;
                case HResult.LicenseExpired:
                    message = "License has expired.";
                    break;
                case HResult.InvalidRawChannelOperation:
                    message = "The operation is not valid for a raw channel.";
                    break;
                case HResult.InvalidNormalizedChannelOperation:
                    message = "The operation is not valid for a normalized channel.";
                    break;
                case HResult.ReadError:
                    message = "Unable to read from file.";
                    break;
                case HResult.FileError:
                    message = "General file error.";
                    break;
                case HResult.InvalidOperation:
                    message = "The operation is not permitted.";
                    break;
                case HResult.StaleIds:
                    message = "IDs have changed and are no longer valid.";
                    break;
                // A null message sends these codes to Marshal.GetExceptionForHR after the switch.
                // The result is the framework's exception for that value, not a
                // DataAccessException.
                case HResult.EndOfData:
                    message = null;
                    break;
                case HResult.IneffectiveMaths:
                    message = null;
                    break;
                case HResult.NonMonotonicTimes:
                    message = null;
                    break;
                case HResult.GyroAccelDataTooShort:
                    message = null;
                    break;
                case HResult.InvalidIndex:
                    message = null;
                    break;
                case HResult.InvalidHandle:
                    message = null;
                    break;
                case HResult.InvalidArgument:
                    message = null;
                    break;
                case HResult.NotInitialized:
                    message = null;
                    break;
                case HResult.NoAccess:
                    message = null;
                    break;
                case HResult.AddPacketError:
                    message = null;
                    break;
                case HResult.Overflow:
                    message = null;
                    break;
                case HResult.Unexpected:
                    message = null;
                    break;
                case HResult.InvalidDataType:
                    message = "Invalid data type";
                    break;
                // The texts from here on refer to the PDS file creator, decoders and compressed
                // blocks. In this handler they still become a plain DataAccessException.
                // OffloadErrorHandler gives several of them offload-specific types before falling
                // back here.
                case HResult.NoChannels:
                    message = "No channels have been added to the PDS file creator.";
                    break;
                case HResult.ChannelNotFound:
                    message = "The specified channel has not been added to the PDS file.";
                    break;
                case HResult.ENoRatesTable:
                    message = "Data cannot be decoded because no rates table exists for the given logger.";
                    break;
                case HResult.EBadHandle:
                    message = "No decoder exists for the given logger.";
                    break;
                case HResult.EBadData:
                    message = "The rates file is either corrupted or incomplete. Not all information needed to create a rates table is present.";
                    break;
                case HResult.EIncompleteData:
                    message = "The data file is incomplete.";
                    break;
                case HResult.MediaChannelNotFound:
                    message = "The specified media channel has not been added to the PDS file.";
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
                case HResult.MissingEvents:
                    message = "Detected missing events.";
                    break;
                case HResult.RatesFileVersionUnsupported:
                    message = "Unsupported version detected for rates file. Unable to process.";
                    break;
                case HResult.EventNotFound:
                    message = "The specified event has not been added to the PDS file.";
                    break;
                case HResult.ECarGraphicsNotAvailable:
                    message = "One or more of the specified groups have not been added to the PDS file.";
                    break;
                case HResult.EBadData2:
                    message = "The rates file contains a rate with zero frequency.";
                    break;
                // Any code not listed, including values outside the enumeration, takes the same
                // framework path as the null-message cases above.
                default:
                    message = null;
                    break;
            }

            // Only the version and lock cases set e inside the switch, so this branch decides for
            // every other code. If there is text, the result is DataAccessException(message, hr);
            // if the text is null, the code goes to Marshal.
            if (e == null)
            {
                e = (message == null) ? Marshal.GetExceptionForHR(hr) : new DataAccessException(message, hr);
            }

            return e;
        }

        /// <summary>
        /// Every member is static, so this private constructor means no instance is created.
        /// </summary>
        private ErrorHandler()
        {
        }
    }
}
