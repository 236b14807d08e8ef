using System;

namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for timer operations
    /// </summary>
    public interface ITimer : IDisposable
    {
        /// <summary>
        /// Starts the timer with the specified interval and callback
        /// </summary>
        /// <param name="interval">Timer interval</param>
        /// <param name="callback">Callback to execute</param>
        void Start(TimeSpan interval, Action callback);
        
        /// <summary>
        /// Stops the timer
        /// </summary>
        void Stop();
    }
}
