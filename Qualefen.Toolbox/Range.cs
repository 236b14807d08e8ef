namespace Qualefen.Toolbox
{
    /// <summary>
    /// The span of values a channel is shown over, from Minimum to Maximum.
    /// </summary>
    public class Range
    {
        public Range(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public double Minimum { get; private set; }
        public double Maximum { get; private set; }
    }
}
