/*
 * Second version of the time-distance control interface, with its own GUID and no base interface.
 * The twenty-seven members of ITbxTimeDistanceCtl are restated in the same order, and eight more
 * follow, covering an active Y axis, separate minimum, maximum, mean and rate statistics,
 * statistics auto-sizing and type, and the statistics split position. Since slot order is the
 * layout, new members can only be appended after TraceColorVariation.
 */
using System.Runtime.InteropServices;
using DordaVio.Toolbox.Integration.Enumerations;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [Guid("AEF2DE14-079D-4866-A621-704952C6D129")]
    [TypeLibType((short)0x1040)]
    internal interface ITbxTimeDistanceCtl2
    {
        uint BorderColor { get; set; }

        BorderStyle BorderStyle { get; set; }

        bool TabStop { get; set; }

        string Caption { get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        Appearance Appearance { get; set; }

        void let_Font([In][MarshalAs(UnmanagedType.Interface)] object ppFont);

        object Font { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In] [param: MarshalAs(UnmanagedType.Interface)] set; }

        bool Enabled { get; set; }

        uint BackColor { get; set; }

        uint ForeColor { get; set; }

        uint GridColor { get; set; }

        TraceStyle TraceStyle { get; set; }

        short PointSize { get; set; }

        bool ShowCursorValues { get; set; }

        bool AutoSizeCursorValues { get; set; }

        bool ShowStatistics { get; set; }

        bool ShowMap { get; set; }

        bool ShowGrid { get; set; }

        bool ShowSegmentBar { get; set; }

        MarkerType MarkerType { get; set; }

        double HorizontalSplitPos { get; set; }

        double VerticalSplitPos { get; set; }

        bool Tiled { get; set; }

        bool DistanceMode { get; set; }

        CursorValueWidth CursorValueWidth { get; set; }

        CursorValueBase CursorValueBase { get; set; }

        int TraceColorVariation { get; set; }

        /// <summary>
        /// The eight additions start here, and their bool members cross the COM boundary as
        /// VARIANT_BOOL by default.
        /// </summary>
        bool ShowActiveYAxis { get; set; }

        bool ShowStatisticsMin { get; set; }

        bool ShowStatisticsMax { get; set; }

        bool ShowStatisticsMean { get; set; }

        bool ShowStatisticsRate { get; set; }

        bool AutoSizeStatistics { get; set; }

        bool TraceStatisticsType { get; set; }

        double StatisticsSplitPos { get; set; }
    }
}
