/*
 * Holds one optimisation setting, shared process-wide through a static property.
 */
namespace DordaVio.Calibration
{
    public static class PcodeOptions
    {
        public static PcodeOptimizations Optimizations { get; set; }
    }
}
