/*
 * Ties a concrete DataFactoryMaths type to a DataFactoryBase: one TMaths instance is created with
 * the factory, and its channel, event and metric lists are handed over when the data items are
 * initialised.
 */
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox
{
    #region Generic DataFactoryBase
    /// <summary>
    /// A wrapper around the Metrics, Channels and Events in DordaVio.Toolbox
    /// </summary>
    public class DataFactoryBase<TMaths> : DataFactoryBase where TMaths : DataFactoryMaths, new()
    {
        private TMaths m_maths = new TMaths();

        #region Protected interface

        #region Abstract & Virtual overrides

        /// <summary>
        /// m_maths is set by a field initializer, which C# runs before any base constructor, so it
        /// exists even if this method is called during construction; its lists were already filled
        /// by its own constructor.
        /// </summary>
        protected override void InitialiseDataItems()
        {
            AddChannels(m_maths.Channels);
            AddEvents(m_maths.Events);
            AddMetrics(m_maths.Metrics);
        }

        #endregion

        #endregion
    }
    #endregion
}
