/*
 * Declares a COM control interface that exposes only common appearance and state properties:
 * border colour and style, tab stop, caption, appearance and enabled state. Without an
 * InterfaceType attribute it defaults to a dual interface, and each property's getter and setter
 * take consecutive slots in declaration order, so reordering members would break calls.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System;
    using System.Runtime.InteropServices;
    

    [TypeLibType(((short)(4160)))]
    [Guid("31E1A88F-2F85-4361-880C-4346312F788D")]
    [ComImport()]
    internal interface ITbxChannelSelect {

        #region Inherited
        uint BorderColor
        {
            get;
            set;
        }

        DordaVio.Toolbox.Integration.Enumerations.BorderStyle BorderStyle {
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

        DordaVio.Toolbox.Integration.Enumerations.Appearance Appearance {
            get;
            set;
        }

        bool Enabled {
            get;
            set;
        }
        #endregion // Inherited
    }


}
