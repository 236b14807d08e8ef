/*
 * Declares the fifth version of the chart recorder control interface, again as one flat list:
 * every member carried from the first, second and third versions in their original order, followed
 * by a historic data time span, statistics display settings, a reference cursor and two navigation
 * methods. The vtable is built from this declaration order, so the carried blocks must match the
 * earlier versions member for member and additions go only at the end. Properties report failing
 * HRESULTs as exceptions, while MoveToMax and MoveToMin return theirs directly.
 */
namespace DordaVio.Toolbox.Integration.Native { 
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Drawing;
    

    [TypeLibType(((short)(4160)))]
    [Guid("954795A5-48E7-4A79-B120-213057119CB4")]
    [ComImport()]
    internal interface ITbxChartRecorderCtl5 {

        // Part of ITbxChartRecorderCtl
        #region Inherited from ITbxChartRecorderCtl
        DordaVio.Toolbox.Integration.Enumerations.Appearance Appearance {
            get; set;
        }

        DordaVio.Toolbox.Integration.Enumerations.BorderStyle BorderStyle {
            get; set;
        }

        uint BorderColor {
            get; set;
        }

        bool TabStop {
            get; set;
        }

        string Caption {
            get;
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        bool Enabled {
            get; set;
        }

        uint BackColor {
            get; set;
        }

        uint ForeColor {
            get; set;
        }

        /// <summary>
        /// The by-value font slot stays ahead of the Font accessors here too.
        /// </summary>
        void let_Font([In()]
        [MarshalAs(UnmanagedType.Interface)]
        object ppFont);

        object Font {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [param: In()]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        uint GridColor {
            get; set;
        }

        bool ShowGrid {
            get; set;
        }

        DordaVio.Toolbox.Integration.Enumerations.TraceStyle TraceStyle {
            get; set;
        }

        uint PointSize {
            get; set;
        }

        bool ShowCursorValues {
            get; set;
        }

        bool AutoSizeCursorValues {
            get; set;
        }

        double VerticalSplitPos {
            get; set;
        }

        bool Tiled {
            get; set;
        }

        long DataTimeSpan {
            [return: MarshalAs(UnmanagedType.I8)]
            get;
            [param: In()]
            [param: MarshalAs(UnmanagedType.I8)]
            set;
        }

        Integration.Enumerations.CursorValueWidth CursorValuesWidth {
            get; set;
        }

        Integration.Enumerations.CursorValueBase CursorValuesBase {
            get; set;
        }
        #endregion // Inherited from ITbxChartRecorderCtl

        // Part of ITbxChartRecorderCtl2
        #region Inherited from ITbxChartRecorderCtl2
        bool ShowActiveYAxis {
            get;
            set;
        }

        #endregion // Inherited from ITbxChartRecorderCtl2

        // Part of ITbxChartRecorderCtl3
        #region Inherited from ITbxChartRecorderCtl3
        bool ShowAlarms {
            get;
            set;
        }

        DordaVio.Toolbox.Integration.Enumerations.AlarmConditionsType AlarmConditionsType {
            get;
            set;
        }

        DordaVio.Toolbox.Integration.Enumerations.EventColorScheme EventColorScheme {
            get;
            set;
        }

        bool FixedGrid {
            get;
            set;
        }

        bool ShowYAxisMarksWhenTiled {
            get;
            set;
        }

        bool ShowGridActiveTraceOnly {
            get; set;
        }

        bool ShowYAxisGrid {
            get; set;
        }

        bool ShowYAxisGridMinorLines {
            get; set;
        }

        bool ShowXAxisGrid {
            get; set;
        }

        bool ShowXAxisGridMinorLines {
            get; set;
        }

        uint ActiveTraceGridColor {
            get; set;
        }

        #endregion // Inherited from ITbxChartRecorderCtl3

        

        #region Additions
        /// <summary>
        /// First addition in this version; like DataTimeSpan it is marshalled as an explicit 64-bit
        /// integer in both directions.
        /// </summary>
        long HistoricDataTimeSpan {
            [return: MarshalAs(UnmanagedType.I8)]
            get;
            [param: In()]
            [param: MarshalAs(UnmanagedType.I8)]
            set;
        }

        /// <summary>
        /// ShowStatistics and the Min, Max and Mean switches below are separate properties, each
        /// taking a get and a set slot.
        /// </summary>
        bool ShowStatistics {
            get;
            set;
        }

        bool ShowStatisticsMin {
            get;
            set;
        }

        bool ShowStatisticsMax {
            get;
            set;
        }

        bool ShowStatisticsMean {
            get;
            set;
        }

        bool AutoSizeStatistics {
            get;
            set;
        }

        double StatisticsSplitPos {
            get;
            set;
        }

        /// <summary>
        /// The statistics type is passed as the enum's underlying integer, so its numbering must
        /// match the native definition.
        /// </summary>
        DordaVio.Toolbox.Integration.Enumerations.TraceStatisticsType TraceStatisticsType {
            get;
            set;
        }

        bool ShowReferenceCursor {
            get;
            set;
        }

        /// <summary>
        /// PreserveSig stops the runtime from turning a failing result into an exception; the raw
        /// HRESULT comes back as a uint, so callers must check it, with 0 meaning success.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        [PreserveSig()]
        uint MoveToMax();

        /// <summary>
        /// Same return convention as MoveToMax, so failures are visible only through the returned
        /// code.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        [PreserveSig()]
        uint MoveToMin();

        #endregion // Additions
    }
}
