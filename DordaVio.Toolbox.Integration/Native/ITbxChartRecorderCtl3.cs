/*
 * Declares the third version of the chart recorder control interface as a flat list: all members
 * of the first version, then ShowActiveYAxis from the second, then alarm, event colour and grid
 * settings. The layout is order-sensitive because the dual interface's slots follow declaration
 * order, so each earlier block must keep its members and their order exactly, and new members can
 * only be appended. None of the members uses PreserveSig, so native failures raise exceptions.
 */
namespace DordaVio.Toolbox.Integration.Native { 
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Drawing;
    

    [TypeLibType(((short)(4160)))]
    [Guid("464DC33D-3EFB-4509-BA5F-282220BBFACC")]
    [ComImport()]
    internal interface ITbxChartRecorderCtl3 {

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
        /// Same separate by-value font slot as in the earlier versions, kept ahead of the Font
        /// accessors.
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

        #region Additions
        /// <summary>
        /// Start of the members new in this version; they follow ShowActiveYAxis, so leaving that
        /// property out would misplace each of them by two slots, one for its getter and one for
        /// its setter.
        /// </summary>
        bool ShowAlarms {
            get;
            set;
        }

        /// <summary>
        /// AlarmConditionsType and EventColorScheme are passed as their underlying integer values,
        /// so their numbering must agree with the native definitions.
        /// </summary>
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

        /// <summary>
        /// Last member of this version; like the other colour properties it is a 32-bit unsigned
        /// value.
        /// </summary>
        uint ActiveTraceGridColor {
            get; set;
        }

        #endregion // Additions
    }
}
