/*
 * Sink for one output channel's samples, identified by a name and described by channel properties.
 * AddData is overloaded for each numeric type from byte to double, once for an array of values and
 * once for a single value. Every overload takes a start time, an interval and a continuity flag
 * alongside the data.
 */
using DordaVio.Toolbox.TelemetryConverter.Input;

namespace DordaVio.Toolbox.TelemetryConverter.Output
{
    public interface ITelemetryOutputChannel
    {
        string Name { get; }

        IChannelProperties Properties { get; }

        /// <summary>
        /// The array forms cover eight element types: byte, sbyte, ushort, short, uint, int, float
        /// and double.
        /// </summary>
        void AddData(long startTime, long interval, bool isContinuous, byte[] values);

        void AddData(long startTime, long interval, bool isContinuous, sbyte[] values);

        void AddData(long startTime, long interval, bool isContinuous, ushort[] values);

        void AddData(long startTime, long interval, bool isContinuous, short[] values);

        void AddData(long startTime, long interval, bool isContinuous, uint[] values);

        void AddData(long startTime, long interval, bool isContinuous, int[] values);

        void AddData(long startTime, long interval, bool isContinuous, float[] values);

        void AddData(long startTime, long interval, bool isContinuous, double[] values);

        /// <summary>
        /// The single-value forms mirror the array forms type for type, so a caller can pass a lone
        /// sample without wrapping it in an array.
        /// </summary>
        void AddData(long startTime, long interval, bool isContinuous, byte value);

        void AddData(long startTime, long interval, bool isContinuous, sbyte value);

        void AddData(long startTime, long interval, bool isContinuous, ushort value);

        void AddData(long startTime, long interval, bool isContinuous, short value);

        void AddData(long startTime, long interval, bool isContinuous, uint value);

        void AddData(long startTime, long interval, bool isContinuous, int value);

        void AddData(long startTime, long interval, bool isContinuous, float value);

        void AddData(long startTime, long interval, bool isContinuous, double value);
    }
}
