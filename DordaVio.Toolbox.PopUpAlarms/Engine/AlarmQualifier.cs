using System;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    /// <summary>
    /// A reference to an <see cref="AlarmQualifierData"/> instance that is implicitly created/destroyed using a reference counting mechanism.
    /// </summary>
    public sealed class AlarmQualifier
        : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmQualifier"/> class.
        /// </summary>
        /// <param name="qualifierData">The qualifier data.</param>
        /// <exception cref="System.ArgumentNullException">qualifierData</exception>
        internal AlarmQualifier(AlarmQualifierData qualifierData)
        {
            // Each AlarmQualifier holds exactly one reference to its shared data, taken here and
            // given back on Dispose.
            if (qualifierData == null)
            {
                throw new ArgumentNullException("qualifierData");
            }
            Data = qualifierData;
            Data.AddRef();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // Clearing Data stops a double Dispose from releasing twice, which would otherwise
            // throw once the count is zero.
            if (disposing && Data != null)
            {
                Data.Release();
                Data = null;
            }
        }

        /// <summary>
        /// Gets the qualifier data.
        /// </summary>
        /// <value class="property-description">The qualifier data.</value>
        /// <remarks>
        /// If <see cref="P:Data" /> is <c>null</c>, the class has been disposed.
        /// </remarks>
        public AlarmQualifierData Data { get; private set; }
    }
}
