/*
 * Declares the dual COM interface of a native dial control, listing its appearance, colour, font,
 * angle and channel display properties. With no InterfaceType given, the default dual layout
 * applies, so the members sit after the IDispatch slots in declaration order. Without PreserveSig,
 * a failing HRESULT throws.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.Toolbox.Integration.Enumerations;


namespace DordaVio.Toolbox.Integration.Native
{
	/// <summary>
	/// Summary description for ITbxDialCtl.
	/// </summary>
	[ComImport,
     Guid("E7095E56-5CF5-46AC-B8A1-18A99EAE7CF3"),
	TypeLibType((short)0x1040)] // Dispatchable|FDual
	internal interface ITbxDialCtl
	{
        Appearance Appearance { get; set; }
		BorderStyle BorderStyle { get; set; }
		uint BorderColor { get; set; }
		bool TabStop { get; set; }
		string Caption { get; [param:In, MarshalAs(UnmanagedType.BStr)] set; }
		bool Enabled { get; set; }
		uint BackColor { get; set; }
		uint ForeColor { get; set; }
		/// <summary>
		/// let_Font takes its own slot ahead of the Font property's get and set, so moving it would
		/// shift every later member.
		/// </summary>
		void let_Font([In, MarshalAs(UnmanagedType.Interface)] Object ppFont);
        object Font {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [param:In, MarshalAs(UnmanagedType.Interface)]
            set;
        }
		uint GridColor { get; set; }
		LayoutOrderType Layout { get; set; }
		double StartAngle { get; set; }
		double EndAngle { get; set; }
		bool ShowChannelValues { get; set; }
		bool AutoSizeChannelValues { get; set; }
		bool DisplayChannelAlarms { get; set; }
		bool DisplayAlarmConditions { get; set; }
	}
}
