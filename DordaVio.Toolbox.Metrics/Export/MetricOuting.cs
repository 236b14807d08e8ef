/*
 * Immutable pair of an outing caption and a count, set once in the constructor.
 */
namespace DordaVio.Toolbox.Metrics.Export
{
    class MetricOuting
    {
        internal MetricOuting(string caption, int count)
        {
            Caption = caption;
            Count = count;
        }

        public string Caption { get; }
        public int Count { get; }

    }
}
