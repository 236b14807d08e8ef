/*
 * Contract for a disposable feature that reports its license state and expiry date.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.TelemetryConverter.Components
{
    public interface IFeature: IDisposable
    {
        /// <summary>
        /// The getter's bool is marshalled as a single byte.
        /// </summary>
        bool IsLicensed { [return: MarshalAs(UnmanagedType.U1)] get; }
        DateTime ExpiryDate { get; }
    }
}
