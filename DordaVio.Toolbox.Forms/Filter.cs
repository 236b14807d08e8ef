using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DordaVio.Toolbox.Displays;

namespace DordaVio.Toolbox.Forms 
{
    /// <summary>
    /// Provides display of filter text.
    /// </summary>
    public sealed class Filter : UserControl, IMessageFilter
    {
        /// <summary>
        /// CharSet.Auto here and on SystemParametersInfo must agree, so the face name is marshalled
        /// with the same character width the called entry point writes. LF_FACESIZE is the fixed
        /// length of the face name in characters.
        /// </summary>
        [StructLayout(LayoutKind. Sequential, CharSet=CharSet.Auto)]
        private struct LOGFONT
        {
            public int lfHeight;
            public int lfWidth;
            public int lfEscapement; 
            public int lfOrientation; 
            public int lfWeight; 
            public byte lfItalic; 
            public byte lfUnderline; 
            public byte lfStrikeOut; 
            public byte lfCharSet; 
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public byte lfPitchAndFamily;
            [ MarshalAs( UnmanagedType.ByValTStr, SizeConst=LF_FACESIZE ) ] 
            public string lfFaceName;
		
            /// <summary>
            /// A struct constructor must assign every field; all metrics start at zero.
            /// </summary>
            public LOGFONT( string lfFaceName )
            {
                this.lfFaceName     = lfFaceName;
                lfHeight            = 
                lfWidth             = 
                lfEscapement        =
                lfOrientation       =
                lfWeight            = 0;
                lfItalic            =
                lfUnderline         =
                lfStrikeOut         =
                lfCharSet           =
                lfOutPrecision      =
                lfClipPrecision     =
                lfQuality           =
                lfPitchAndFamily    = 0;
            }
        }

        /// <summary>
        /// The fields must keep this order and count, since the native call fills the structure by
        /// layout. A struct is laid out sequentially by default.
        /// </summary>
        private struct NONCLIENTMETRICS
        {
            public int    cbSize;
            public int    iBorderWidth;
            public int    iScrollWidth;
            public int    iScrollHeight;
            public int    iCaptionWidth;
            public int    iCaptionHeight;
            public LOGFONT lfCaptionFont;
            public int    iSMCaptionWidth;
            public int    iSMCaptionHeight;
            public LOGFONT lfSMCaptionFont;
            public int    iMenuWidth;
            public int    iMenuHeight;
            public LOGFONT lfMenuFont;
            public LOGFONT lfStatusFont;
            public LOGFONT lfMessageFont;
        }

        private const int CaptionLeftSideMargin = 2;
        private const int CaptionRightSideMargin = 6;
        private const int LF_FACESIZE = 32;
        private const int SPI_GETNONCLIENTMETRICS = 41;

        [DllImport("user32", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Auto)]
		static extern int SystemParametersInfo(int uAction, int uParam, ref NONCLIENTMETRICS lpvParam, int fuWinIni);

        /// <summary>
        /// 256 and 260 are WM_KEYDOWN and WM_SYSKEYDOWN. Key-up and character messages are left
        /// alone.
        /// </summary>
        private const int KeyDownWindowsMessageCode = 256;
        private const int SystemKeyDownWindowsMessageCode = 260;

        private readonly StringFilter m_baseFilter = new StringFilter();
        private readonly Timer m_filterTimer;

        private string m_caption = "Filter:";

        /// <summary>
        /// Called when the filter criteria should be re-evaluated
        /// </summary>
        public event EventHandler Evaluate;

        /// <summary>
        /// Creates a new instance of the Filter class
        /// </summary>
        public Filter()
        {
            InitializeComponent();

            NONCLIENTMETRICS ncMetrics = new NONCLIENTMETRICS();

            // SystemParametersInfo checks cbSize against the structure it fills, so it must be set
            // before the call.
            ncMetrics.cbSize = Marshal.SizeOf( ncMetrics );

            SystemParametersInfo( SPI_GETNONCLIENTMETRICS, 0, ref ncMetrics, 0 );
            // A negative lfHeight gives the character height, so negating it yields a positive
            // size. This replaces the Tahoma font set by InitializeComponent, which therefore has
            // to run first.
            Font = new Font( ncMetrics.lfMessageFont.lfFaceName, -ncMetrics.lfMessageFont.lfHeight, GraphicsUnit.World );

            m_filterTimer = new Timer();
            m_filterTimer.Enabled = false;
            m_filterTimer.Interval = 500;
            m_filterTimer.Tick += new EventHandler( TimerTick );

            // Double buffering hides the fill-then-draw sequence in OnPaint, which would otherwise
            // flicker.
            this.DoubleBuffered = true;
        }
        /// <summary>
        /// Gets or sets the current text for the filter
        /// </summary>
        public string FilterText
        {
            get { return m_baseFilter.Filter; }
            set { m_baseFilter.Filter = value; }
        }
        /// <summary>
        /// Process timer ticks
        /// </summary>
        /// <param name="sender">The timer.</param>
        /// <param name="e">The event args associated with the event.</param>
        private void TimerTick( object sender, EventArgs e )
        {
            // The timer is stopped on its first tick, so Evaluate is raised once per start; the
            // next handled key starts it again.
            m_filterTimer.Enabled = false;
            OnEvaluate( EventArgs.Empty );
        }
        /// <summary>
        /// Set the bounds of the control
        /// </summary>
        /// <param name="x">the x co-ordinate of the bounding rectangle.</param>
        /// <param name="y">the y co-ordinate of the bounding rectangle.</param>
        /// <param name="width">the width of the bounding rectangle.</param>
        /// <param name="height">the height of the bounding rectangle.</param>
        /// <param name="specified">Which members are specified</param>
        protected override void SetBoundsCore( int x, int y, int width, int height, BoundsSpecified specified )
        {
			int adjustedHeight;
			
			// calculate the size of the caption
			using( Bitmap bitmap = new Bitmap( Math.Max( 1, ClientRectangle.Width ), Math.Max( 1, ClientRectangle.Height ) ) )
			using( Graphics graphics = Graphics.FromImage( bitmap ) )
			using( APIHelper.TextDrawer textDrawer = new APIHelper.TextDrawer( graphics, this.Font ) )
			{
				Size captionSize = textDrawer.MeasureString( m_caption );
				// The height is the caption height plus half of it, rounded: a 13 pixel caption
				// gives 13 + 7 = 20.
				adjustedHeight = captionSize.Height + (int)( ( captionSize.Height / 2.0 ) + 0.5 );
			}
            // The height argument is always replaced by the computed one, so the control's height
            // follows its font whatever height is asked for.
            base.SetBoundsCore( x, y, width, adjustedHeight, specified );
        }
        /// <summary>
        /// Processes the paint events and dispatches appropriately
        /// </summary>
        /// <param name="e">The event args associated with the event.</param>
        protected override void OnPaint( PaintEventArgs e )
        {
			using( APIHelper.TextDrawer textDrawer = new APIHelper.TextDrawer( e.Graphics, this.Font, ColorScheme.MenuColor, Enabled ? ColorScheme.ForeColor : ColorScheme.GrayTextColor ) )
			{
				Size captionSize = textDrawer.MeasureString( m_caption );
				// This must stay the same formula as in SetBoundsCore, so the filled band matches
				// the control's height.
				int adjustedHeight = captionSize.Height + (int)( ( captionSize.Height / 2.0 ) + 0.5 );
				Rectangle drawRectangle = new Rectangle( 0, 0, ClientRectangle.Width, adjustedHeight );

				using( Brush backBrush = new SolidBrush( ColorScheme.MenuColor ) )
				{
					e.Graphics.FillRectangle( backBrush, drawRectangle );
				}
            
				BackColor = ColorScheme.MenuColor;

				drawRectangle.X = CaptionLeftSideMargin;
				drawRectangle.Y += 2;
				textDrawer.DrawString( m_caption, drawRectangle );

				// The filter text starts 6 pixels past the caption and stops 2 pixels short of the
				// right edge.
				drawRectangle.X = captionSize.Width + CaptionRightSideMargin;
				drawRectangle.Width = ( ClientRectangle.Right - drawRectangle.Left ) - CaptionLeftSideMargin;
				drawRectangle.Y += 1;
				drawRectangle.Height -= 2;
				DrawFilterText( textDrawer, drawRectangle );
			}
        }
        /// <summary>
        /// Draws the filter text associated with the filter.
        /// </summary>
        /// <param name="textDrawer">The text drawer used to draw text.</param>
        /// <param name="filterRectangle">The area to draw to.</param>
        private void DrawFilterText( APIHelper.TextDrawer textDrawer, Rectangle filterRectangle )
        {
            Rectangle effectiveLayoutRectangle = filterRectangle;
            string filterString = m_baseFilter.ToString();

            int filterCount = filterString.Length;
            int wordStart = -1;
            
            for( int index = 0; index < filterCount; index++ )
            {
                if( Char.IsWhiteSpace( filterString[ index ] ) )
                {
                    if( wordStart != -1 )
                    {
                        if( DrawFilterTextSubString( textDrawer, filterString.Substring( wordStart, index - wordStart ), ref effectiveLayoutRectangle, false ) )
                        {
                            break;
                        }
                        else
                        {
                            wordStart = -1;
                        }
                    }
                    
                    // The filter string marks a wildcard as a whitespace character followed by the
                    // wildcard itself. The character after the whitespace is drawn highlighted and
                    // then skipped by the extra increment. The whitespace itself is never drawn.
                    if( DrawFilterTextSubString( textDrawer, filterString.Substring( index + 1, 1 ), ref effectiveLayoutRectangle, true ) )
                    {
                        break;
                    }
                    else
                    {
                        index++;
                    }
                }
                else if( wordStart == -1 )
                {
                    // This marks where a run of non-whitespace starts; the run is drawn plain when
                    // the next whitespace or the end is reached.
                    wordStart = index;
                }
            }

            // The final word is drawn here when the text does not end in whitespace.
            if( wordStart != -1 )
            {
                DrawFilterTextSubString( textDrawer, filterString.Substring( wordStart, filterCount - wordStart ), ref effectiveLayoutRectangle, false );
            }
        }
        /// <summary>
        /// Draws the specified filter text substring and updates the layout 
        /// rectangle. A wildcard is drawn with a background colour applied to 
        /// signify its role as a wildcard.
        /// </summary>
        /// <param name="textDrawer">The text drawer to use.</param>
        /// <param name="subString">The substring to draw.</param>
        /// <param name="layoutRectangle">The current layouut rectangle.</param>
        /// <param name="isWildcard">Whether the substring is a wild card string</param>
        /// <returns><code>true</code> if there is no space left, else <code>false</code>.</returns>
        private bool DrawFilterTextSubString( APIHelper.TextDrawer textDrawer, string subString, ref Rectangle layoutRectangle, bool isWildcard )
        {
            int subStringWidth = textDrawer.MeasureString( subString ).Width;
            // A piece that reaches or passes the right edge is still drawn, clipped to the space
            // left and ended with an ellipsis by DrawText. Returning true tells the caller to stop
            // laying out.
            bool atEdge = layoutRectangle.Left + subStringWidth >= layoutRectangle.Right;

            Rectangle drawRectangle = Rectangle.FromLTRB( layoutRectangle.Left, layoutRectangle.Top, Math.Min( layoutRectangle.Left + subStringWidth, layoutRectangle.Right ), layoutRectangle.Bottom );

            // A wildcard at the edge keeps the plain background.
            if( isWildcard && !atEdge )
            {
                textDrawer.BackColor = CreateHighlightColour( textDrawer.BackColor );
            }

            textDrawer.DrawString( subString, drawRectangle );
            
            // The next piece starts where this one ended.
            layoutRectangle = Rectangle.FromLTRB( drawRectangle.Right, layoutRectangle.Top, layoutRectangle.Right, layoutRectangle.Bottom );

            if( isWildcard && !atEdge )
            {
                // This puts back the back colour OnPaint gave the drawer, so the next word is
                // drawn unhighlighted.
                textDrawer.BackColor = ColorScheme.MenuColor;
            }
            return atEdge;
        }
        /// <summary>
        /// Creates a similar colour to the colour specified but modified in a
        /// way considered "valid" when drawing highlighted text.
        /// </summary>
        /// <param name="colour">The reference colour.</param>
        /// <returns>A similar colour to use as a background for highlighting.</returns>
        private Color CreateHighlightColour( Color colour )
        {
            return Color.FromArgb(
                                    AdjustColourByteValue( colour.R ),
                                    AdjustColourByteValue( colour.G ),
                                    AdjustColourByteValue( colour.B )
                                 );
        }
        /// <summary>
        /// Adjusts a byte value used to represent colour components
        /// </summary>
        /// <param name="colourByte">>The colour component to adjust</param>
        /// <returns>The adjusted value in the range 80 to 210</returns>
        private byte AdjustColourByteValue( byte colourByte )
        {
            byte highlightedComponent = colourByte;

            // byte.MaxValue >> 1 is 127, which splits components into a lower and an upper half.
            if( colourByte <= byte.MaxValue >> 1 )
            {
                highlightedComponent += 80;
            }
            else
            {
                // Byte addition wraps, so adding 211 to the upper half is the same as subtracting
                // 45. 200 becomes 155 and 255 becomes 210, while the lower half gains 80 (0
                // becomes 80, 127 becomes 207). Every result stays in the range 80 to 210.
                highlightedComponent += 211;
            }
            return highlightedComponent;
        }
        /// <summary>
        /// Matches the specified matchItem against the filter.
        /// </summary>
        /// <param name="pattern">The item to match against.</param>
        /// <returns><code>true</code> if the item matches the filter else <code>false</code>.</returns>
        public bool Match( string pattern )
        {
            bool match = false;
            if( m_baseFilter != null )
            {
                match = m_baseFilter.IsMatch( pattern );
            }
            return match;
        }
        /// <summary>
        /// Raises the evaluate event.
        /// </summary>
        /// <param name="e">Any event data associated with the event.</param>
        private void OnEvaluate( EventArgs e )
        {
            if( Evaluate != null )
            {
                Evaluate( this, e );
            }
        }
        /// <summary>
        /// Filters the specified message
        /// </summary>
        /// <param name="message">The message to filter.</param>
        /// <returns>
        /// true to filter the message and stop it from being dispatched; false to allow the
        /// message to continue to the next filter or control.
        /// </returns>
        public bool PreFilterMessage( ref Message message )
        {
            bool handled = false;
            // Returning true stops the message from being dispatched, so keys the filter accepts
            // never reach the focused control.
            if( message.Msg == KeyDownWindowsMessageCode || message.Msg == SystemKeyDownWindowsMessageCode  )
            {
                // For both key-down messages, the low word of wParam carries the virtual key code.
                Keys keyCode = (Keys)( message.WParam.ToInt32() & 0xFFFF );
                handled = ProcessKey( keyCode );
            }
            return handled;
        }
        /// <summary>
        /// Processes the specified key code
        /// </summary>
        /// <param name="keyCode">The key code.</param>
        /// <returns>
        /// <code>true</code> if the key code was handled or false if not.
        /// </returns>
        public bool ProcessKey( Keys keyCode )
        {
            bool handled = false;
            
            bool wildcard = APIHelper.AreControlAndShiftKeysDown;

            switch( keyCode )
            {
                // A space in the filter marks the next character as a wildcard, so the Space key
                // is not turned into a character here. These keys leave handled false, so the
                // message carries on to the focused control.
                case Keys.Space:
                case Keys.Multiply:
                case Keys.Add:
                case Keys.Subtract:
                    break;

                default:
                    char keyChar = '\0';
                    if( APIHelper.GetCharacterFromKeyCode( keyCode, ref keyChar ) )
                    {
                        handled = HandleKeys( keyChar, wildcard );
                    }
                    break;
            }
            
            return handled;
        }
        /// <summary>
        /// Handles a character extended with shift and control state.
        /// </summary>
        /// <param name="keyChar">The character.</param>
        /// <param name="wildcard"><code>true</code> if the control and shift keys
        /// were both pressed.</param>
        /// <returns><code>true</code> if the key was processed.</returns>
        private bool HandleKeys( char keyChar, bool wildcard )
        {
            bool handled = true;

            bool invert = false;
            // process wild card
            if( wildcard )
            {
                if( keyChar == '*' || keyChar == '?' )
                {
                    // A space is fed to the filter ahead of the '*' or '?' to mark that character
                    // as a wildcard. DrawFilterText reads the same space-then-character pairing
                    // back when it highlights.
                    handled = m_baseFilter.ProcessChar( ' ', invert );
                }
            }
            // The character is passed to the filter even if the marker space was refused. The key
            // counts as handled only when both were accepted.
            handled &= m_baseFilter.ProcessChar( keyChar, invert );

            if( handled )
            {
                // Update paints at once, so the typed character shows before the next key is
                // processed instead of when the message queue is idle.
                Invalidate();
                Update();

                // Reset the timer...
                m_filterTimer.Enabled = true;
            }
            return handled;
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"><code>true</code> if managed resources should be disposed;
        /// otherwise, <code>false</code>.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        
        private IContainer components = null;

        /// <summary>
        /// Initialise the component
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Filter
            // 
            Font = new Font( "Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point,  0  );
			Name = "Filter";
			Size = new Size( 160, 32 );
            this.ResumeLayout( false );
        }

        #endregion

        private static class APIHelper
        {
            /// <summary>
            /// These are the virtual key codes for Control (17) and Shift (0x10). The high bit 0x80
            /// of a key's state byte is set while the key is down.
            /// </summary>
            private const int ControlVirtualKey = 17;
            private const int ShiftVirtualKey = 0x10;
            private const int KeyStateKeyDown = 0x80;

            private static readonly StringBuilder m_characterBuffer = new StringBuilder( 1 );

            /// <summary>
            /// Gets a character from the specified key code.
            /// </summary>
            /// <param name="keyCode">The key code.</param>
            /// <param name="character">The character.</param>
            /// <returns><code>true</code> if the character was processed.</returns>
            public static bool GetCharacterFromKeyCode( Keys keyCode, ref char character )
            {
                bool processed = false;
                
                byte[] keyboardState = GetKeyboardState();
                
                // set control to not down
                keyboardState[ ControlVirtualKey ] = 0;

                // MapVirtualKey with map type 0 turns the virtual key into a scan code. Any
                // nonzero result counts as a character, and only the first buffer entry is read.
                if( ToUnicode( (int)keyCode, MapVirtualKey( (int)keyCode, 0 ), keyboardState, m_characterBuffer, 1, 0 ) != 0 )
                {
                    character = m_characterBuffer[ 0 ];
                    processed = true;
                }

                return processed;
            }
            /// <summary>
            /// Gets an indication of whether the control and shift keys are 
            /// down.
            /// </summary>
            /// <value>
            /// <code>true</code> if the control and shift keys are both down else
            /// <code>false</code>.
            /// </value>
            public static bool AreControlAndShiftKeysDown
            {
                get
                {
                    byte[] keyboardState = GetKeyboardState();
                    return ( keyboardState[ ControlVirtualKey ] & KeyStateKeyDown ) == KeyStateKeyDown
                        && ( keyboardState[ ShiftVirtualKey ] & KeyStateKeyDown ) == KeyStateKeyDown;
                }
            }
            /// <summary>
            /// Gets the keyboard state.
            /// </summary>
            /// <returns>An array of bytes representing the keyboard state.</returns>
            private static byte[] GetKeyboardState()
            {
                // GetKeyboardState needs a 256-byte buffer, one entry per virtual key.
                byte[] keyStates = new byte[ KeyDownWindowsMessageCode ];
                GetKeyboardState( keyStates );
                
                return keyStates;
            }
            /// <summary>
            /// Defines valid types of flags
            /// </summary>
            [Flags]
            private enum DrawTextFormatFlag : uint
            {
                Left                  = 0x00000000,
                VCenter               = 0x00000004,
                SingleLine            = 0x00000020,
                CalculateRectangle    = 0x00000400,
                NoPrefix              = 0x00000800,
                Ellipsis              = 0x00008000,
                /// <summary>
                /// Drawing is single line and vertically centred, with '&amp;' drawn literally
                /// rather than as a mnemonic prefix and an ellipsis when the text is clipped.
                /// VCenter only takes effect together with SingleLine.
                /// </summary>
                DrawTextStandard = DrawTextFormatFlag.Left | DrawTextFormatFlag.VCenter | DrawTextFormatFlag.SingleLine | DrawTextFormatFlag.NoPrefix | DrawTextFormatFlag.Ellipsis,
                /// <summary>
                /// CalculateRectangle makes DrawText grow the rectangle to fit the text without
                /// drawing anything. NoPrefix keeps '&amp;' measured like any other character.
                /// </summary>
                MeasureTextStandard = DrawTextFormatFlag.CalculateRectangle | DrawTextFormatFlag.Left | DrawTextFormatFlag.SingleLine | DrawTextFormatFlag.NoPrefix
            }
            [DllImport( "user32.dll" )]
            private static extern int ToUnicode( int virtualKey, int scanCode, byte[] keyStates, [Out] [MarshalAs( UnmanagedType.LPWStr )] StringBuilder buffer, int bufferLength, int flags );
            [DllImport( "user32.dll" )]
            private static extern int MapVirtualKey( int code, int mapType );
            [DllImport( "user32.dll" )]
            private static extern int GetKeyboardState( byte[] keyStates );
            [DllImport( "user32.dll" )]
            private static extern int DrawText( IntPtr dcHandle, string text, int textLength, ref Rect rect, uint formatflags );
            [DllImport( "gdi32.dll" )]
            private static extern IntPtr SelectObject( IntPtr dcHandle, IntPtr objectHandle );
            [DllImport( "gdi32.dll" )]
            private static extern bool DeleteObject( IntPtr hObject );
            [DllImport( "gdi32.dll" )]
            private static extern int SetBkColor( IntPtr dcHandle, int color );
            [DllImport( "gdi32.dll" )]
            private static extern int SetTextColor( IntPtr dcHandle, int color );

            /// <summary>
            /// The field order left, top, right, bottom matches the native RECT that DrawText reads
            /// and writes.
            /// </summary>
            [Serializable]
            private struct Rect
            {
                private int m_left;
                private int m_top;
                private int m_right;
                private int m_bottom;
                public Rect( Rectangle rectangle )
                {
                    m_left = rectangle.Left;
                    m_top = rectangle.Top;
                    m_right = rectangle.Right;
                    m_bottom = rectangle.Bottom;
                }
                public Rectangle Rectangle
                {
                    get { return Rectangle.FromLTRB( m_left, m_top, m_right, m_bottom ); }
                }
            }

            /// <summary>
            /// Provides a drop in replacement for TextRenderer for producing
            /// better measurements using the old graphics interop method.
            /// </summary>
            public sealed class TextDrawer : IDisposable
            {
                private Graphics m_graphics;
                private IntPtr m_fontHandle;
                private IntPtr m_oldFont;
                private bool m_disposed;
                private Color m_foreColour = Color.Empty;
                private Color m_backColour = Color.Empty;

                /// <summary>
                /// Constructs a text drawer to draw text into the specified
                /// graphics object using the font supplied.
                /// </summary>
                /// <param name="graphics">The graphics object.</param>
                /// <param name="font">The font to use.</param>
                /// <exception cref="ArgumentNullException">Thrown if either
                /// the graphics or font are null.</exception>
                public TextDrawer( Graphics graphics, Font font )
                {
                    if( graphics == null ) { throw new ArgumentNullException( "graphics" ); }
                    if( font == null ) { throw new ArgumentNullException( "font" ); }
                    m_graphics = graphics;
                    // ToHfont creates a GDI font that this drawer owns and deletes in Dispose.
                    m_fontHandle = font.ToHfont();
                    // The previous font is kept so Dispose can select it back.
                    IntPtr dcHandle = m_graphics.GetHdc();
                    {
                        // set the font in the dc
                        m_oldFont = SelectObject( dcHandle, m_fontHandle );
                    }
                    m_graphics.ReleaseHdc();
                }
                /// <summary>
                /// Constructs a text drawer to draw text into the specified
                /// graphics object using the font, back colour and fore colour
                /// specified.
                /// </summary>
                /// <param name="graphics">The graphics object.</param>
                /// <param name="font">The font to use.</param>
                /// <param name="backColour">The background colour.</param>
                /// <param name="foreColour">The foreground (text) colour.</param>
                /// <exception cref="ArgumentNullException">Thrown if either
                /// the graphics or font are null.</exception>
                public TextDrawer( Graphics graphics, Font font, Color backColour, Color foreColour )
                    : this( graphics, font )
                {
                    BackColor = backColour;
                    ForeColor = foreColour;
                }
                /// <summary>
                /// Gets the graphics object that is being used by this text 
                /// drawer to draw its text.
                /// </summary>
                /// <value>The graphics object being used.</value>
                public Graphics Graphics
                {
                    get { return m_graphics; }
                }
                /// <summary>
                /// Gets or sets the background colour for the drawing context.
                /// </summary>
                /// <value>The background colour.</value>
                public Color BackColor
                {
                    get	{ return m_backColour; }
                    set
                    {
                        // Only changes reach the DC. Until a colour is first set, the DC keeps its
                        // own colour, as with the two-argument constructor.
                        if( m_backColour != value )
                        {
                            m_backColour = value;
                            // ToWin32 gives a Win32 colour value, dropping the alpha channel.
                            SetBkColor( m_graphics.GetHdc(), ColorTranslator.ToWin32( m_backColour ) );
                            m_graphics.ReleaseHdc();
                        }
                    }
                }
                /// <summary>
                /// Gets or sets the texxt colour for the drawing context.
                /// </summary>
                /// <value>The text colour.</value>
                public Color ForeColor
                {
                    get	{ return m_foreColour; }
                    set
                    {
                        if( m_foreColour != value )
                        {
                            m_foreColour = value;
                            SetTextColor( m_graphics.GetHdc(), ColorTranslator.ToWin32( m_foreColour ) );
                            m_graphics.ReleaseHdc();
                        }
                    }
                }
                /// <summary>
                /// Measures the specified text.
                /// </summary>
                /// <param name="text">The text.</param>
                /// <returns>The bounding rectangle for the measured text.</returns>
                public Size MeasureString( string text )
                {
                    Size size = Size.Empty;
                    if( text.Length > 0 )
                    {
                        IntPtr dcHandle = m_graphics.GetHdc();
                        {
                            // Because the rectangle starts at the origin, the right and bottom
                            // DrawText writes back are the text's width and height. If DrawText
                            // fails, Size.Empty is returned.
                            Rectangle rectangle = new Rectangle( 0, 0, int.MaxValue, int.MaxValue );
                            Rect rect = new Rect( rectangle );
                            if( DrawText( dcHandle,
                                          text,
                                          text.Length,
                                          ref rect,
                                          (uint)DrawTextFormatFlag.MeasureTextStandard ) != 0 )
                            {
                                size = rect.Rectangle.Size;
                            }
                            m_graphics.ReleaseHdc();
                        }
                    }
                    else
                    {
                        size = new Size( 0, 0 );
                    }
                    return size;
                }
                /// <summary>
                /// Draws the specified string.
                /// </summary>
                /// <param name="text">The string.</param>
                /// <param name="layoutRectangle">The layout rectangle.</param>
                public void DrawString( string text, Rectangle layoutRectangle )
                {
                    if( text.Length > 0 )
                    {
                        IntPtr dcHandle = m_graphics.GetHdc();
                        {
                            Rect rect = new Rect( layoutRectangle );
                            DrawText( dcHandle,
                                      text,
                                      text.Length,
                                      ref rect,
                                      (uint)DrawTextFormatFlag.DrawTextStandard );
                            m_graphics.ReleaseHdc();
                        }
                    }
                }
                /// <summary>
                /// Dispose of this object.
                /// </summary>
                public void Dispose()
                {
                    if( !m_disposed )
                    {
                        // The original font is selected back into the DC before the created font
                        // is deleted, because a font still selected into a DC should not be
                        // deleted. The Graphics belongs to the caller and is not disposed here.
                        SelectObject( m_graphics.GetHdc(), m_oldFont );
                        m_graphics.ReleaseHdc();

                        DeleteObject( m_fontHandle );
                        
                        // The disposed flag makes a second Dispose do nothing.
                        m_graphics = null;

                        m_disposed = true;
                    }
                }
            }
        }
    }
}
