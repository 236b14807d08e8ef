using System;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// A data-access failure; HResult carries the code that <see cref="ErrorHandler"/> mapped.
    /// </summary>
    public class DataAccessException : Exception
    {
        public DataAccessException(string message) : base(message)
        {
        }

        public DataAccessException(string message, int hr) : base(message)
        {
            HResult = hr;
        }
    }

    /// <summary>
    /// The file format version is not supported.
    /// </summary>
    public class FileVersionDataAccessException : DataAccessException
    {
        public FileVersionDataAccessException(string message, int hr) : base(message, hr)
        {
        }
    }

    /// <summary>
    /// The file stayed locked by another process.
    /// </summary>
    public class LockTimeoutDataAccessException : DataAccessException
    {
        public LockTimeoutDataAccessException(string message, int hr) : base(message, hr)
        {
        }
    }

    /// <summary>
    /// Logger offload data is corrupt.
    /// </summary>
    public class CorruptOffloadDataAccessException : DataAccessException
    {
        public CorruptOffloadDataAccessException(string message, int hr) : base(message, hr)
        {
        }
    }

    /// <summary>
    /// Channel offload data is corrupt; the times tell which part could still be decoded.
    /// </summary>
    public class CorruptChannelOffloadDataAccessException : CorruptOffloadDataAccessException
    {
        public CorruptChannelOffloadDataAccessException(string message, ref long startTime, ref long firstErrorTime, ref long estimatedEndTime, int hr) : base(message, hr)
        {
            StartTime = startTime;
            FirstErrorTime = firstErrorTime;
            EstimatedEndTime = estimatedEndTime;
        }

        public long StartTime { get; }

        public long FirstErrorTime { get; }

        public long EstimatedEndTime { get; }
    }
}
