/*
 * Holds either data or a kind of failure with its message. Because the constructor is private,
 * only the four factory methods create instances. IsSuccess is derived from ErrorType, so only
 * Success yields true.
 */
namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// The outcome of a subscription service call: its data, or the kind of failure and a message
    /// for the user.
    /// </summary>
    public class ServiceResult<T>
    {
        private ServiceResult(T data, ServiceErrorType errorType, string errorMessage)
        {
            Data = data;
            ErrorType = errorType;
            ErrorMessage = errorMessage;
        }

        public bool IsSuccess => ErrorType == ServiceErrorType.None;

        public T Data { get; }

        public ServiceErrorType ErrorType { get; }

        public string ErrorMessage { get; }

        /// <summary>
        /// Success carries no message. The failure factories store default(T) as Data, so callers
        /// check IsSuccess before reading it.
        /// </summary>
        public static ServiceResult<T> Success(T data) => new ServiceResult<T>(data, ServiceErrorType.None, null);

        public static ServiceResult<T> AuthenticationError(string message) => new ServiceResult<T>(default(T), ServiceErrorType.Authentication, message);

        public static ServiceResult<T> NetworkError(string message) => new ServiceResult<T>(default(T), ServiceErrorType.Network, message);

        public static ServiceResult<T> UnexpectedError(string message) => new ServiceResult<T>(default(T), ServiceErrorType.Unexpected, message);
    }
}
