/*
 * Registers a consumer data analysis tool built on the ConsumerMath type.
 */
using DordaVio.Toolbox;
using DordaVio.Toolbox.Tools;

namespace Qualefen.Toolbox.AnalysisTool
{
    [Tool("Consumer Data Analysis")]
    class ConsumerDataFactory : DataFactoryBase<ConsumerMath>
    {
    }
}
