/*
 * Opens theme data for the "Window" class through the UxTheme base. It also provides a static
 * helper that turns the themed dialog background texture on or off for any control's window, only
 * while theming is active.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace DordaVio.Toolbox.Forms
{
    /// <summary>
    /// Window UX Theme
    /// </summary>
    public sealed class WindowUxTheme : UxTheme
    {
        #region COM API
        [DllImport( "UxTheme.dll" )]
        static extern int
            EnableThemeDialogTexture( IntPtr hWnd, EnableTextureFlags flags );
        #endregion

        #region Construction
        public WindowUxTheme( System.Windows.Forms.Control control )
            : base( control, "Window" )
        {
        }
        #endregion

        #region Texture
        [Flags]
        public enum EnableTextureFlags : uint
        {
            Disable = 0x00000001,
            Enable = 0x00000002,
            UseTabTexture = 0x00000004,
            /// <summary>
            /// Enable (2) combined with UseTabTexture (4): 2 | 4 = 6.
            /// </summary>
            EnableTab = 0x00000006
        }

        public static void EnableTexture( Control control, EnableTextureFlags flags )
        {
            if( UxTheme.IsActive )
            {
                // Reading Handle creates the window if it does not exist yet; the native result is
                // discarded.
                EnableThemeDialogTexture( control.Handle, flags );
            }
        }
        #endregion
    }
}
