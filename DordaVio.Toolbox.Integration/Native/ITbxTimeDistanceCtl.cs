/*
 * Declares the COM properties of the time-distance display control, covering border and
 * appearance, caption and font, colours as uint values, trace and marker styling, visible panels,
 * split positions, tiling, distance mode and cursor value formatting. TypeLibType 0x1040 combines
 * the dual and dispatchable flags. Without PreserveSig, a failing HRESULT from any accessor is
 * thrown as a .NET exception. Each property takes a get slot and then a set slot in declaration
 * order.
 */
using System.Runtime.InteropServices;
using DordaVio.Toolbox.Integration.Enumerations;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [Guid("EA976F3C-56E1-433E-A4EE-3CE3D53E6CE5")]
    [TypeLibType((short)0x1040)]
    internal interface ITbxTimeDistanceCtl
    {
        uint BorderColor { get; set; }

        BorderStyle BorderStyle { get; set; }

        bool TabStop { get; set; }

        string Caption { get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        Appearance Appearance { get; set; }

        /// <summary>
        /// let_Font takes a slot of its own ahead of the Font property's accessors and can only set
        /// the font.
        /// </summary>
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
    }
}
