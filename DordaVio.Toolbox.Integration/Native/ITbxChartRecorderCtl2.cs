/*
 * Declares the second version of the chart recorder control interface. It does not inherit
 * ITbxChartRecorderCtl but repeats every member of it, in the same order and with the same
 * marshalling, so the slots line up with the first version, then adds ShowActiveYAxis at the end.
 * Failing HRESULTs surface as exceptions because no member uses PreserveSig.
 */
namespace DordaVio.Toolbox.Integration.Native { 
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Drawing;
    

    [TypeLibType(((short)(4160)))]
    [Guid("C3C3DA48-82AD-422e-9ED2-4194077F4B72")]
    [ComImport()]
    internal interface ITbxChartRecorderCtl2 {

        // Part of ITbxChartRecorderCtl
        #region Inherited from ITbxChartRecorderCtl

        DordaVio.Toolbox.Integration.Enumerations.Appearance Appearance {
            get;
            set;
        }

        DordaVio.Toolbox.Integration.Enumerations.BorderStyle BorderStyle {
            get;
            set;
        }

        uint BorderColor {
            get;
            set;
        }

        bool TabStop {
            get;
            set;
        }

        string Caption {
            get;
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        bool Enabled {
            get;
            set;
        }

        uint BackColor {
            get;
            set;
        }

        uint ForeColor {
            get;
            set;
        }

        /// <summary>
        /// Kept in the same position as in the first version; moving or dropping it would shift
        /// every later slot by one, and later properties would call the wrong native entry.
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
            get;
            set;
        }

        bool ShowGrid {
            get;
            set;
        }

        DordaVio.Toolbox.Integration.Enumerations.TraceStyle TraceStyle {
            get;
            set;
        }

        uint PointSize {
            get;
            set;
        }

        bool ShowCursorValues {
            get;
            set;
        }

        bool AutoSizeCursorValues {
            get;
            set;
        }

        double VerticalSplitPos {
            get;
            set;
        }

        bool Tiled {
            get;
            set;
        }

        /// <summary>
        /// Same explicit 64-bit marshalling as in the first version.
        /// </summary>
        long DataTimeSpan {
            [return: MarshalAs(UnmanagedType.I8)]
            get;
            [param: In()]
            [param: MarshalAs(UnmanagedType.I8)]
            set;
        }

        Integration.Enumerations.CursorValueWidth CursorValuesWidth {
            get;
            set;
        }

        Integration.Enumerations.CursorValueBase CursorValuesBase {
            get;
            set;
        }
        #endregion // Inherited from ITbxChartRecorderCtl

        #region Additions
        /// <summary>
        /// The only addition; placed last so every slot shared with the first version keeps its
        /// index.
        /// </summary>
        bool ShowActiveYAxis {
            get;
            set;
        }

        #endregion // Additions

    }
}
