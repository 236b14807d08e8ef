/*
 * Abstract base for a metric set that exposes per-type properties as a read-only dictionary.
 */
using System;
using System.Collections.ObjectModel;

namespace DordaVio.DataAnalysis
{
    public abstract class ChannelMetrics : IDisposable
    {
        public abstract ReadOnlyDictionary<ChannelMetricType, ChannelMetricProperties> Properties { get; }

        protected virtual void Dispose(bool disposing) 
        {
        }

        public void Dispose() 
        {
            // The base Dispose(bool) does nothing, so subclasses override it to release their own
            // resources.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
