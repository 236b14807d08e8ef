/*
 * Declares the second dial control interface, which has the same properties in the same order as
 * ITbxDialCtl, followed by switches for tick, tick label and channel name visibility. Because it
 * is dual and bound by position, the shared members must keep that shared order so the new ones
 * land in the native control's later slots.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.Toolbox.Integration.Enumerations;

namespace DordaVio.Toolbox.Integration.Native
{
	/// <summary>
	/// Summary description for ITbxDialCtl2.
	/// </summary>
	[ComImport, Guid("5F2FEB21-ADD7-4852-84E2-67F4E0DF1A84"),
	TypeLibType((short)0x1040)] // Dispatchable|FDual
	internal interface ITbxDialCtl2
	{
        Appearance Appearance { get; set; }
		BorderStyle BorderStyle { get; set; }
		uint BorderColor { get; set; }
		bool TabStop { get; set; }
		string Caption { get; [param:In, MarshalAs(UnmanagedType.BStr)] set; }
		bool Enabled { get; set; }
		uint BackColor { get; set; }
		uint ForeColor { get; set; }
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
		/// <summary>
		/// These three follow the layout shared with ITbxDialCtl, so inserting members above them
		/// would move their slots.
		/// </summary>
		bool ShowTicks { get; set; }
		bool ShowTickLabels { get; set; }
		bool ShowChannelNames { get; set; }
	}
}
