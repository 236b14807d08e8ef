/*
 * Declares three dispatch-capable COM interfaces for a channel display control. Each later
 * interface restates every member of the one before it, in the same order, and then appends its
 * own members at the end. It does not inherit from the earlier interface. Because an imported COM
 * interface's members map to its slots in declaration order, this keeps every shared member in the
 * same position across all three versions.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.Toolbox.Integration.Enumerations;

//
// This file contains an interface that has been created for COM Interop only.
// It contains references to managed or non-COM compatable types and as such is
// not part of the Data Model or Public API.
//
namespace DordaVio.Toolbox.Integration.Native
{
    
    /// <summary>
    /// Dispinterface part of the control
    /// </summary>
	[
		ComImport,
		Guid("A87D1F31-989F-11D5-A660-0080ADF03226"),
		TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)
	]
	internal interface ITbxChannelDisplayCtl
	{
		/// <summary>
		/// Members must not be reordered, removed or inserted here, because each one's declaration
		/// position is its COM slot and the other two interfaces repeat this exact sequence.
		/// </summary>
		Appearance Appearance { get; set; }
		uint BorderColor { get; set; }
		BorderStyle BorderStyle { get; set; }

		/// <summary>
		/// The setter's value is marshalled in as a BSTR. The getter relies on the default string
		/// marshalling for COM interfaces, which is also BSTR.
		/// </summary>
		string Caption
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
			get;
		}

		bool TabStop { get; set; }
		bool Enabled { get; set; }
		uint BackColor { get; set; }
		uint ForeColor { get; set; }
		/// <summary>
		/// A font can be assigned through this method as well as through the Font property's
		/// setter. Both pass it as a COM interface pointer typed as object.
		/// </summary>
		void let_Font([In, MarshalAs(UnmanagedType.Interface)] object ppFont);
		object Font
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
        bool ShowHeader { get; set; }
        bool ShowGrid { get; set; }
        bool ShowChannelName { get; set; }
        bool ShowUnits { get; set; }
		/// <summary>
		/// Only the compiler warning marks this property as obsolete. It must stay in its slot,
		/// because removing it would shift GridColor, HeaderFont and every later member.
		/// </summary>
		[Obsolete("The new ITbxChannelOrderingProperties interface should be used")]
        ITbxChannelsOrderCollection ChannelsOrder  
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
			
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		uint GridColor { get; set; }

		object HeaderFont
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
			
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// This comes after HeaderFont, whereas let_Font comes before Font. Each keeps its own
		/// position, since these orders set the slots.
		/// </summary>
		void let_HeaderFont([In, MarshalAs(UnmanagedType.Interface)] object ppFont);
    }

	/// <summary>
    /// Dispinterface part of the control
    /// </summary>
	[
		ComImport,
		Guid("F9A5448C-A942-4DB4-8D58-7909F647AE80"),
		TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)
	]
	internal interface ITbxChannelDisplayCtl2
	{
		/// <summary>
		/// Repeats the first interface's nineteen members in identical order, so calls shared with
		/// the first version land on the same slots.
		/// </summary>
		Appearance Appearance { get; set; }
		uint BorderColor { get; set; }
		BorderStyle BorderStyle { get; set; }

		string Caption
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
			get;
		}

		bool TabStop { get; set; }
		bool Enabled { get; set; }
		uint BackColor { get; set; }
		uint ForeColor { get; set; }
		void let_Font([In, MarshalAs(UnmanagedType.Interface)] object ppFont);
		object Font
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		bool ShowHeader { get; set; }
		bool ShowGrid { get; set; }
		bool ShowChannelName { get; set; }
		bool ShowUnits { get; set; }
		[Obsolete("The new ITbxChannelOrderingProperties interface should be used")]
		ITbxChannelsOrderCollection ChannelsOrder  
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
			
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		uint GridColor { get; set; }

		object HeaderFont
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
			
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		void let_HeaderFont([In, MarshalAs(UnmanagedType.Interface)] object ppFont);
		/// <summary>
		/// This is the only member this version adds, and it is placed last so the earlier slots
		/// stay where they were.
		/// </summary>
		bool ShowChannelAlarms { get; set; }
	}

	/// <summary>
	/// Dispinterface part of the control
	/// </summary>
	[
		ComImport,
		Guid("5DC3C866-E6A0-45D0-B201-2B1E7BF00444"),
		TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)
	]
	internal interface ITbxChannelDisplayCtl3
	{
		/// <summary>
		/// Matches the second interface member for member, then appends the two cursor properties
		/// below.
		/// </summary>
		Appearance Appearance { get; set; }
		uint BorderColor { get; set; }
		BorderStyle BorderStyle { get; set; }

		string Caption
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
			get;
		}

		bool TabStop { get; set; }
		bool Enabled { get; set; }
		uint BackColor { get; set; }
		uint ForeColor { get; set; }
		void let_Font([In, MarshalAs(UnmanagedType.Interface)] object ppFont);
		object Font
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		bool ShowHeader { get; set; }
		bool ShowGrid { get; set; }
		bool ShowChannelName { get; set; }
		bool ShowUnits { get; set; }
		[Obsolete("The new ITbxChannelOrderingProperties interface should be used")]
		ITbxChannelsOrderCollection ChannelsOrder
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;

			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		uint GridColor { get; set; }

		object HeaderFont
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;

			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		void let_HeaderFont([In, MarshalAs(UnmanagedType.Interface)] object ppFont);
		/// <summary>
		/// Shows or hides active channel alarm data in the header of the channel display.
		/// </summary>
		bool ShowChannelAlarms
		{
			get; set;
		}
		/// <summary>
		/// Gets/sets the width of the cursor value.
		/// </summary>
		CursorValueWidth CursorValueWidth
		{
			set;
			get;
		}
		/// <summary>
		/// Gets/sets the base of cursor values for bitset channels.
		/// </summary>
		CursorValueBase CursorValueBase
		{
			set; get;
		}
	}
}
