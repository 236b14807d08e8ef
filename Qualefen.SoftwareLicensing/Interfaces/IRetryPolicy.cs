using System;
using System.Threading.Tasks;

namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for retry policy operations
    /// </summary>
    public interface IRetryPolicy
    {
        /// <summary>
        /// Executes an operation with quiet retry for network operations
        /// </summary>
        /// <typeparam name="T">Return type of the operation</typeparam>
        /// <param name="operation">Operation to execute</param>
        /// <param name="operationName">Name of the operation for retry policy</param>
        /// <returns>Result of the operation</returns>
        Task<T> ExecuteAsync<T>(Func<Task<T>> operation, string operationName);
    }
}
