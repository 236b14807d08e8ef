/*
 * Declares the COM property interface of a chart recorder control: shared appearance settings,
 * colours, font, grid and trace options, cursor-value display, split position, tiling and the
 * displayed data time span. Being dual by default, its vtable slots follow the declaration order,
 * one slot per accessor, so members must stay in this order. No member uses PreserveSig, so a
 * failing HRESULT from the native control surfaces as an exception.
 */
namespace DordaVio.Toolbox.Integration.Native { 
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Drawing;

    [TypeLibType(((short)(4160)))]
    [Guid("FC5D3ECD-E49D-4F37-96D6-42820ADA39E5")]
    [ComImport()]
    internal interface ITbxChartRecorderCtl
    {
        DordaVio.Toolbox.Integration.Enumerations.Appearance Appearance {
            get;
            set;
        }

        DordaVio.Toolbox.Integration.Enumerations.BorderStyle BorderStyle {
            get;
            set;
        }

        uint BorderColor
        {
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

        uint BackColor
        {
            get;
            set;
        }

        uint ForeColor
        {
            get;
            set;
        }

        /// <summary>
        /// let_Font and the Font setter are two distinct slots that both pass an interface pointer;
        /// let_Font is declared before the Font accessors and so sits ahead of them in the vtable.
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

        uint GridColor
        {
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

        uint PointSize
        {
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
        /// Marshalled as an explicit 64-bit integer in both directions, so the native side sees the
        /// full long value.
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
    }
}
