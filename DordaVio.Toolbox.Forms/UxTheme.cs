/*
 * Wraps the Windows visual-styles API for one control. The constructor stores the control and a
 * theme class name, then opens theme data for the control's window and keeps that handle in
 * m_themeHandle. Subclasses read the handle through ThemeHandle and pass it, with part and state
 * numbers, to the protected native drawing calls. While the instance is registered as a message
 * filter, a theme-change message makes it close and reopen the handle and repaint the control.
 * Dispose closes the handle, and the nested enums hold part and state numbers for various theme
 * classes.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Forms
{
    /// <summary>
    /// Being abstract, it is created only through subclasses, and each subclass fixes the theme
    /// class name in its base-constructor call, as with "TREEVIEW" and "Window".
    /// </summary>
    public abstract class UxTheme : IDisposable, IMessageFilter
    {
        #region COM API
        /// <summary>
        /// Returns a theme data handle for the given class list, or IntPtr.Zero when no theme data
        /// matches or visual styles are off.
        /// </summary>
        [DllImport( "UxTheme.dll" )]
        static extern IntPtr
            OpenThemeData( IntPtr hwnd, [MarshalAs( UnmanagedType.LPTStr )]string pszClassList );

        /// <summary>
        /// Releases a handle obtained from OpenThemeData; CloseTheme ignores the returned HRESULT.
        /// </summary>
        [DllImport( "UxTheme.dll" )]
        static extern int
            CloseThemeData( IntPtr hTheme );

        /// <summary>
        /// Draws the given part in the given state into the device context inside pRect, clipped to
        /// pClipRect; both rectangles go by ref because the native function takes pointers to RECT.
        /// </summary>
        [DllImport( "UxTheme.dll" )]
        protected static extern int
            DrawThemeBackground(
            IntPtr hTheme,
            IntPtr hdc,
            int iPartId,
            int iStateId,
            ref Rect pRect,
            ref Rect pClipRect );

        /// <summary>
        /// IsActive combines this call with IsAppThemed, so a theme must be active system-wide as
        /// well as enabled for this application.
        /// </summary>
        [DllImport( "UxTheme.dll" )]
        static extern bool
            IsThemeActive();

        [DllImport( "UxTheme.dll" )]
        static extern bool
            IsAppThemed();


        /// <summary>
        /// The caller supplies three StringBuilders, each with its capacity passed as the matching
        /// maximum character count; ExactSpelling with Unicode binds to the export name exactly as
        /// written.
        /// </summary>
        [DllImport( "UxTheme.dll", ExactSpelling = true, CharSet = CharSet.Unicode )]
        protected static extern int
            GetCurrentThemeName(
            StringBuilder pszThemeFileName, int dwMaxNameChars,
            StringBuilder pszColorBuff, int cchMaxColorChars,
            StringBuilder pszSizeBuff, int cchMaxSizeChars );

        /// <summary>
        /// Paints the parent window's background for the area prc of hwnd into hdc, so a child
        /// control can draw over what lies behind it.
        /// </summary>
        [DllImport( "UxTheme.dll" )]
        protected static extern int
            DrawThemeParentBackground( IntPtr hwnd, IntPtr hdc, ref Rect prc );
        #endregion

        #region COM structures and constants
        /// <summary>
        /// The four ints must stay in left, top, right, bottom order, because the struct is laid
        /// out sequentially and passed by ref where native code expects a RECT.
        /// </summary>
        [Serializable]
        protected struct Rect
        {
            int left, top, right, bottom;

            /// <summary>
            /// Converts from the x/y/width/height form to edges, so Rectangle(10, 20, 30, 40) gives
            /// left 10, top 20, right 40 and bottom 60.
            /// </summary>
            public Rect( Rectangle rectangle )
            {
                this.left = rectangle.Left;
                this.top = rectangle.Top;
                this.right = rectangle.Right;
                this.bottom = rectangle.Bottom;
            }
        }

        /// <summary>
        /// The Windows theme-changed message number, matched in PreFilterMessage.
        /// </summary>
        const int ThemeChangedWindowsMessage = 0x031A;
        #endregion

        #region Window Parts and States
        /// <summary>
        /// Like every enum below, each value is an iPartId or iStateId number as the theme API
        /// expects it, and numbering starts at 1.
        /// </summary>
        enum UsxThemeTABParts
        {
            TABP_TABITEM = 1,
            TABP_TABITEMLEFTEDGE = 2,
            TABP_TABITEMRIGHTEDGE = 3,
            TABP_TABITEMBOTHEDGE = 4,
            TABP_TOPTABITEM = 5,
            TABP_TOPTABITEMLEFTEDGE = 6,
            TABP_TOPTABITEMRIGHTEDGE = 7,
            TABP_TOPTABITEMBOTHEDGE = 8,
            TABP_PANE = 9,
            TABP_BODY = 10,
        }
        
        /// <summary>
        /// State numbers for an arrow button: four directions times four states, so pointing down
        /// and hot is 4 + 2 = 6.
        /// </summary>
        enum UxThemeARROWBTNStates
        {
            ABS_UPNORMAL = 1,
            ABS_UPHOT = 2,
            ABS_UPPRESSED = 3,
            ABS_UPDISABLED = 4,
            ABS_DOWNNORMAL = 5,
            ABS_DOWNHOT = 6,
            ABS_DOWNPRESSED = 7,
            ABS_DOWNDISABLED = 8,
            ABS_LEFTNORMAL = 9,
            ABS_LEFTHOT = 10,
            ABS_LEFTPRESSED = 11,
            ABS_LEFTDISABLED = 12,
            ABS_RIGHTNORMAL = 13,
            ABS_RIGHTHOT = 14,
            ABS_RIGHTPRESSED = 15,
            ABS_RIGHTDISABLED = 16,
        }

        /// <summary>
        /// State numbers for the TTP_BALLOON tooltip part.
        /// </summary>
        enum UxThemeBALLOONStates
        {
            TTBS_NORMAL = 1,
            TTBS_LINK = 2,
        }

        /// <summary>
        /// Push buttons, radio buttons and check boxes each have their own state enum below:
        /// PushButtonStates, RadioButtonStates and CheckBoxStates.
        /// </summary>
        enum UxThemeButtonParts
        {
            BP_PUSHBUTTON = 1,
            BP_RADIOBUTTON = 2,
            BP_CHECKBOX = 3,
            BP_GROUPBOX = 4,
            BP_USERBUTTON = 5,
        }

        enum UxThemeCLOCKParts
        {
            CLP_TIME = 1,
        }

        enum UxThemeCLOCKStates
        {
            CLS_NORMAL = 1,
        }

        enum UxThemeCLOSEStates
        {
            TTCS_NORMAL = 1,
            TTCS_HOT = 2,
            TTCS_PRESSED = 3,
        }

        enum UxThemeCaptionStates
        {
            CS_ACTIVE = 1,
            CS_INACTIVE = 2,
            CS_DISABLED = 3,
        }

        /// <summary>
        /// Unchecked states take 1–4, checked 5–8 and mixed 9–12, so checked and hot is 4 + 2 = 6.
        /// </summary>
        enum UxThemeCheckBoxStates
        {
            CBS_UNCHECKEDNORMAL = 1,
            CBS_UNCHECKEDHOT = 2,
            CBS_UNCHECKEDPRESSED = 3,
            CBS_UNCHECKEDDISABLED = 4,
            CBS_CHECKEDNORMAL = 5,
            CBS_CHECKEDHOT = 6,
            CBS_CHECKEDPRESSED = 7,
            CBS_CHECKEDDISABLED = 8,
            CBS_MIXEDNORMAL = 9,
            CBS_MIXEDHOT = 10,
            CBS_MIXEDPRESSED = 11,
            CBS_MIXEDDISABLED = 12,
        }

        enum UxThemeChevronStates
        {
            CHEVS_NORMAL = 1,
            CHEVS_HOT = 2,
            CHEVS_PRESSED = 3,
        }

        /// <summary>
        /// The CBS_ names here do not clash with those in UxThemeCheckBoxStates, because each name
        /// is scoped to its own enum.
        /// </summary>
        enum UxThemeCloseButtonStates
        {
            CBS_NORMAL = 1,
            CBS_HOT = 2,
            CBS_PUSHED = 3,
            CBS_DISABLED = 4,
        }


        enum UxThemeComboBoxParts
        {
            CP_DROPDOWNBUTTON = 1,
        }

        enum UxThemeComboBoxStates
        {
            CBXS_NORMAL = 1,
            CBXS_HOT = 2,
            CBXS_PRESSED = 3,
            CBXS_DISABLED = 4,
        }

        enum UxThemeDOWNHORZStates
        {
            DNHZS_NORMAL = 1,
            DNHZS_HOT = 2,
            DNHZS_PRESSED = 3,
            DNHZS_DISABLED = 4,
        }

        enum UxThemeDOWNStates
        {
            DNS_NORMAL = 1,
            DNS_HOT = 2,
            DNS_PRESSED = 3,
            DNS_DISABLED = 4,
        }

        enum UxThemeEDITParts
        {
            EP_EDITTEXT = 1,
            EP_CARET = 2,
        }

        enum UxThemeEDITTEXTStates
        {
            ETS_NORMAL = 1,
            ETS_HOT = 2,
            ETS_SELECTED = 3,
            ETS_DISABLED = 4,
            ETS_FOCUSED = 5,
            ETS_READONLY = 6,
            ETS_ASSIST = 7,
        }

        enum UxThemeEXPLORERBARParts
        {
            EBP_HEADERBACKGROUND = 1,
            EBP_HEADERCLOSE = 2,
            EBP_HEADERPIN = 3,
            EBP_IEBARMENU = 4,
            EBP_NORMALGROUPBACKGROUND = 5,
            EBP_NORMALGROUPCOLLAPSE = 6,
            EBP_NORMALGROUPEXPAND = 7,
            EBP_NORMALGROUPHEAD = 8,
            EBP_SPECIALGROUPBACKGROUND = 9,
            EBP_SPECIALGROUPCOLLAPSE = 10,
            EBP_SPECIALGROUPEXPAND = 11,
            EBP_SPECIALGROUPHEAD = 12,
        }

        enum UxThemeFrameStates
        {
            FS_ACTIVE = 1,
            FS_INACTIVE = 2,
        }

        enum UxThemeGroupBoxStates
        {
            GBS_NORMAL = 1,
            GBS_DISABLED = 2,
        }

        enum UxThemeHEADERCLOSEStates
        {
            EBHC_NORMAL = 1,
            EBHC_HOT = 2,
            EBHC_PRESSED = 3,
        }

        enum UxThemeHEADERITEMLEFTStates
        {
            HILS_NORMAL = 1,
            HILS_HOT = 2,
            HILS_PRESSED = 3,
        }

        enum UxThemeHEADERITEMRIGHTStates
        {
            HIRS_NORMAL = 1,
            HIRS_HOT = 2,
            HIRS_PRESSED = 3,
        }

        enum UxThemeHEADERITEMStates
        {
            HIS_NORMAL = 1,
            HIS_HOT = 2,
            HIS_PRESSED = 3,
        }

        enum UxThemeHEADERPINStates
        {
            EBHP_NORMAL = 1,
            EBHP_HOT = 2,
            EBHP_PRESSED = 3,
            EBHP_SELECTEDNORMAL = 4,
            EBHP_SELECTEDHOT = 5,
            EBHP_SELECTEDPRESSED = 6,
        }

        /// <summary>
        /// Header parts; the sort-arrow part has its own states in UxThemeHEADERSORTARROWStates.
        /// </summary>
        enum UxThemeHEADERParts
        {
            HP_HEADERITEM = 1,
            HP_HEADERITEMLEFT = 2,
            HP_HEADERITEMRIGHT = 3,
            HP_HEADERSORTARROW = 4,
        }

        enum UxThemeHEADERSORTARROWStates
        {
            HSAS_SORTEDUP = 1,
            HSAS_SORTEDDOWN = 2,
        }

        enum UxThemeHelpButtonStates
        {
            HBS_NORMAL = 1,
            HBS_HOT = 2,
            HBS_PUSHED = 3,
            HBS_DISABLED = 4,
        }

        enum UxThemeHorzScrollStates
        {
            HSS_NORMAL = 1,
            HSS_HOT = 2,
            HSS_PUSHED = 3,
            HSS_DISABLED = 4,
        }

        enum UxThemeHorzThumbStates
        {
            HTS_NORMAL = 1,
            HTS_HOT = 2,
            HTS_PUSHED = 3,
            HTS_DISABLED = 4,
        }

        enum UxThemeIEBARMENUStates
        {
            EBM_NORMAL = 1,
            EBM_HOT = 2,
            EBM_PRESSED = 3,
        }

        enum UxThemeLISTITEMStates
        {
            LIS_NORMAL = 1,
            LIS_HOT = 2,
            LIS_SELECTED = 3,
            LIS_DISABLED = 4,
            LIS_SELECTEDNOTFOCUS = 5,
        }

        enum UxThemeLISTVIEWParts
        {
            LVP_LISTITEM = 1,
            LVP_LISTGROUP = 2,
            LVP_LISTDETAIL = 3,
            LVP_LISTSORTEDDETAIL = 4,
            LVP_EMPTYTEXT = 5,
        }

        enum UxThemeLOGOFFBUTTONSStates
        {
            SPLS_NORMAL = 1,
            SPLS_HOT = 2,
            SPLS_PRESSED = 3,
        }

        enum UxThemeMENUBANDParts
        {
            MDP_NEWAPPBUTTON = 1,
            MDP_SEPERATOR = 2,
        }

        enum UxThemeMENUBANDStates
        {
            MDS_NORMAL = 1,
            MDS_HOT = 2,
            MDS_PRESSED = 3,
            MDS_DISABLED = 4,
            MDS_CHECKED = 5,
            MDS_HOTCHECKED = 6,
        }

        enum UxThemeMOREPROGRAMSARROWStates
        {
            SPS_NORMAL = 1,
            SPS_HOT = 2,
            SPS_PRESSED = 3,
        }

        enum UxThemeMaxButtonStates
        {
            MAXBS_NORMAL = 1,
            MAXBS_HOT = 2,
            MAXBS_PUSHED = 3,
            MAXBS_DISABLED = 4,
        }

        enum UxThemeMaxCaptionStates
        {
            MXCS_ACTIVE = 1,
            MXCS_INACTIVE = 2,
            MXCS_DISABLED = 3,
        }

        enum UxThemeMenuParts
        {
            MP_MENUITEM = 1,
            MP_MENUDROPDOWN = 2,
            MP_MENUBARITEM = 3,
            MP_MENUBARDROPDOWN = 4,
            MP_CHEVRON = 5,
            MP_SEPARATOR = 6,
        }

        enum UxThemeMenuStates
        {
            MS_NORMAL = 1,
            MS_SELECTED = 2,
            MS_DEMOTED = 3,
        }

        enum UxThemeMinButtonStates
        {
            MINBS_NORMAL = 1,
            MINBS_HOT = 2,
            MINBS_PUSHED = 3,
            MINBS_DISABLED = 4,
        }

        enum UxThemeMinCaptionStates
        {
            MNCS_ACTIVE = 1,
            MNCS_INACTIVE = 2,
            MNCS_DISABLED = 3,
        }

        enum UxThemeNORMALGROUPCOLLAPSEStates
        {
            EBNGC_NORMAL = 1,
            EBNGC_HOT = 2,
            EBNGC_PRESSED = 3,
        }

        enum UxThemeNORMALGROUPEXPANDStates
        {
            EBNGE_NORMAL = 1,
            EBNGE_HOT = 2,
            EBNGE_PRESSED = 3,
        }

        enum UxThemePROGRESSParts
        {
            PP_BAR = 1,
            PP_BARVERT = 2,
            PP_CHUNK = 3,
            PP_CHUNKVERT = 4,
        }

        enum UxThemePageParts
        {
            PGRP_UP = 1,
            PGRP_DOWN = 2,
            PGRP_UPHORZ = 3,
            PGRP_DOWNHORZ = 4,
        }

        enum UxThemePushButtonStates
        {
            PBS_NORMAL = 1,
            PBS_HOT = 2,
            PBS_PRESSED = 3,
            PBS_DISABLED = 4,
            PBS_DEFAULTED = 5,
        }

        /// <summary>
        /// Unchecked states take 1–4 and checked states 5–8, following the same pattern as the
        /// check box states without a mixed group.
        /// </summary>
        enum UxThemeRadioButtonStates
        {
            RBS_UNCHECKEDNORMAL = 1,
            RBS_UNCHECKEDHOT = 2,
            RBS_UNCHECKEDPRESSED = 3,
            RBS_UNCHECKEDDISABLED = 4,
            RBS_CHECKEDNORMAL = 5,
            RBS_CHECKEDHOT = 6,
            RBS_CHECKEDPRESSED = 7,
            RBS_CHECKEDDISABLED = 8,
        }

        enum UxThemeRebarParts
        {
            RP_GRIPPER = 1,
            RP_GRIPPERVERT = 2,
            RP_BAND = 3,
            RP_CHEVRON = 4,
            RP_CHEVRONVERT = 5,
        }

        enum UxThemeRestoreButtonStates
        {
            /// <summary>
            /// The RBS_ prefix is shared with the radio button states, but these are separate enums
            /// with different meanings for the same numbers.
            /// </summary>
            RBS_NORMAL = 1,
            RBS_HOT = 2,
            RBS_PUSHED = 3,
        }

        enum UxThemeSCROLLBARParts
        {
            SBP_ARROWBTN = 1,
            SBP_THUMBBTNHORZ = 2,
            SBP_THUMBBTNVERT = 3,
            SBP_LOWERTRACKHORZ = 4,
            SBP_UPPERTRACKHORZ = 5,
            SBP_LOWERTRACKVERT = 6,
            SBP_UPPERTRACKVERT = 7,
            SBP_GRIPPERHORZ = 8,
            SBP_GRIPPERVERT = 9,
            SBP_SIZEBOX = 10,
        }

        enum UxThemeSCROLLBARStates
        {
            SCRBS_NORMAL = 1,
            SCRBS_HOT = 2,
            SCRBS_PRESSED = 3,
            SCRBS_DISABLED = 4,
        }

        enum UxThemeSIZEBOXStates
        {
            SZB_RIGHTALIGN = 1,
            SZB_LEFTALIGN = 2,
        }

        enum UxThemeSPECIALGROUPCOLLAPSEStates
        {
            EBSGC_NORMAL = 1,
            EBSGC_HOT = 2,
            EBSGC_PRESSED = 3,
        }

        enum UxThemeSPECIALGROUPEXPANDStates
        {
            EBSGE_NORMAL = 1,
            EBSGE_HOT = 2,
            EBSGE_PRESSED = 3,
        }

        enum UxThemeSPINStates
        {
            SPNP_UP = 1,
            SPNP_DOWN = 2,
            SPNP_UPHORZ = 3,
            SPNP_DOWNHORZ = 4,
        }

        /// <summary>
        /// State numbers for the TTP_STANDARD tooltip part.
        /// </summary>
        enum UxThemeSTANDARDStates
        {
            TTSS_NORMAL = 1,
            TTSS_LINK = 2,
        }
        
        enum UxThemeSTARTPANELParts
        {
            SPP_USERPANE = 1,
            SPP_MOREPROGRAMS = 2,
            SPP_MOREPROGRAMSARROW = 3,
            SPP_PROGLIST = 4,
            SPP_PROGLISTSEPARATOR = 5,
            SPP_PLACESLIST = 6,
            SPP_PLACESLISTSEPARATOR = 7,
            SPP_LOGOFF = 8,
            SPP_LOGOFFBUTTONS = 9,
            SPP_USERPICTURE = 10,
            SPP_PREVIEW = 11,
        }

        enum UxThemeStatusParts
        {
            SP_PANE = 1,
            SP_GRIPPERPANE = 2,
            SP_GRIPPER = 3,
        }

        enum UxThemeSysButtonStates
        {
            SBS_NORMAL = 1,
            SBS_HOT = 2,
            SBS_PUSHED = 3,
            SBS_DISABLED = 4,
        }

        /// <summary>
        /// The tab item variants here and below all share the same five states, with focused last
        /// at 5.
        /// </summary>
        enum UxThemeTABITEMBOTHEDGESStates
        {
            TIBES_NORMAL = 1,
            TIBES_HOT = 2,
            TIBES_SELECTED = 3,
            TIBES_DISABLED = 4,
            TIBES_FOCUSED = 5,
        }

        enum UxThemeTABITEMLEFTEDGEStates
        {
            TILES_NORMAL = 1,
            TILES_HOT = 2,
            TILES_SELECTED = 3,
            TILES_DISABLED = 4,
            TILES_FOCUSED = 5,
        }

        enum UxThemeTABITEMRIGHTEDGEStates
        {
            TIRES_NORMAL = 1,
            TIRES_HOT = 2,
            TIRES_SELECTED = 3,
            TIRES_DISABLED = 4,
            TIRES_FOCUSED = 5,
        }

        enum UxThemeTABITEMStates
        {
            TIS_NORMAL = 1,
            TIS_HOT = 2,
            TIS_SELECTED = 3,
            TIS_DISABLED = 4,
            TIS_FOCUSED = 5,
        }

        enum UxThemeTASKBANDParts
        {
            TDP_GROUPCOUNT = 1,
            TDP_FLASHBUTTON = 2,
            TDP_FLASHBUTTONGROUPMENU = 3,
        }
        
        enum UxThemeTASKBARParts
        {
            TBP_BACKGROUNDBOTTOM = 1,
            TBP_BACKGROUNDRIGHT = 2,
            TBP_BACKGROUNDTOP = 3,
            TBP_BACKGROUNDLEFT = 4,
            TBP_SIZINGBARBOTTOM = 5,
            TBP_SIZINGBARRIGHT = 6,
            TBP_SIZINGBARTOP = 7,
            TBP_SIZINGBARLEFT = 8,
        }

        /// <summary>
        /// The trackbar thumb state enums put FOCUSED at 4 and DISABLED at 5, unlike the
        /// button-like families where DISABLED is 4.
        /// </summary>
        enum UxThemeTHUMBBOTTOMStates
        {
            TUBS_NORMAL = 1,
            TUBS_HOT = 2,
            TUBS_PRESSED = 3,
            TUBS_FOCUSED = 4,
            TUBS_DISABLED = 5,
        }

        enum UxThemeTHUMBLEFTStates
        {
            TUVLS_NORMAL = 1,
            TUVLS_HOT = 2,
            TUVLS_PRESSED = 3,
            TUVLS_FOCUSED = 4,
            TUVLS_DISABLED = 5,
        }

        enum UxThemeTHUMBRIGHTStates
        {
            TUVRS_NORMAL = 1,
            TUVRS_HOT = 2,
            TUVRS_PRESSED = 3,
            TUVRS_FOCUSED = 4,
            TUVRS_DISABLED = 5,
        }

        enum UxThemeTHUMBStates
        {
            TUS_NORMAL = 1,
            TUS_HOT = 2,
            TUS_PRESSED = 3,
            TUS_FOCUSED = 4,
            TUS_DISABLED = 5,
        }

        enum UxThemeTHUMBTOPStates
        {
            TUTS_NORMAL = 1,
            TUTS_HOT = 2,
            TUTS_PRESSED = 3,
            TUTS_FOCUSED = 4,
            TUTS_DISABLED = 5,
        }

        enum UxThemeTHUMBVERTStates
        {
            TUVS_NORMAL = 1,
            TUVS_HOT = 2,
            TUVS_PRESSED = 3,
            TUVS_FOCUSED = 4,
            TUVS_DISABLED = 5,
        }
        
        enum UxThemeTICSStates
        {
            TSS_NORMAL = 1,
        }
    
        enum UxThemeTICSVERTStates
        {
            TSVS_NORMAL = 1,
        }
        
        /// <summary>
        /// Tooltip parts; the standard and balloon parts take the STANDARD and BALLOON state enums
        /// above.
        /// </summary>
        enum UxThemeTOOLTIPParts
        {
            TTP_STANDARD = 1,
            TTP_STANDARDTITLE = 2,
            TTP_BALLOON = 3,
            TTP_BALLOONTITLE = 4,
            TTP_CLOSE = 5,
        }

        enum UxThemeTOPTABITEMBOTHEDGESStates
        {
            TTIBES_NORMAL = 1,
            TTIBES_HOT = 2,
            TTIBES_SELECTED = 3,
            TTIBES_DISABLED = 4,
            TTIBES_FOCUSED = 5,
        }

        enum UxThemeTOPTABITEMLEFTEDGEStates
        {
            TTILES_NORMAL = 1,
            TTILES_HOT = 2,
            TTILES_SELECTED = 3,
            TTILES_DISABLED = 4,
            TTILES_FOCUSED = 5,
        }

        enum UxThemeTOPTABITEMRIGHTEDGEStates
        {
            TTIRES_NORMAL = 1,
            TTIRES_HOT = 2,
            TTIRES_SELECTED = 3,
            TTIRES_DISABLED = 4,
            TTIRES_FOCUSED = 5,
        }

        enum UxThemeTOPTABITEMStates
        {
            TTIS_NORMAL = 1,
            TTIS_HOT = 2,
            TTIS_SELECTED = 3,
            TTIS_DISABLED = 4,
            TTIS_FOCUSED = 5,
        }

        /// <summary>
        /// Trackbar parts; most parts have their own state enum, such as THUMBSTATES for TKP_THUMB
        /// and TICSStates for TKP_TICS.
        /// </summary>
        enum UxThemeTRACKBARParts
        {
            TKP_TRACK = 1,
            TKP_TRACKVERT = 2,
            TKP_THUMB = 3,
            TKP_THUMBBOTTOM = 4,
            TKP_THUMBTOP = 5,
            TKP_THUMBVERT = 6,
            TKP_THUMBLEFT = 7,
            TKP_THUMBRIGHT = 8,
            TKP_TICS = 9,
            TKP_TICSVERT = 10,
        }

        enum UxThemeTRACKBARStates
        {
            TKS_NORMAL = 1,
        }

        enum UxThemeTRACKStates
        {
            TRS_NORMAL = 1,
        }

        enum UxThemeTRACKVERTStates
        {
            TRVS_NORMAL = 1,
        }

        enum UxThemeTRAYNOTIFYParts
        {
            TNP_BACKGROUND = 1,
            TNP_ANIMBACKGROUND = 2,
        }

        enum UxThemeToolBarParts
        {
            TP_BUTTON = 1,
            TP_DROPDOWNBUTTON = 2,
            TP_SPLITBUTTON = 3,
            TP_SPLITBUTTONDROPDOWN = 4,
            TP_SEPARATOR = 5,
            TP_SEPARATORVERT = 6,
        }

        enum UxThemeToolBarStates
        {
            TS_NORMAL = 1,
            TS_HOT = 2,
            TS_PRESSED = 3,
            TS_DISABLED = 4,
            TS_CHECKED = 5,
            TS_HOTCHECKED = 6,
        }

        enum UxThemeUPHORZStates
        {
            UPHZS_NORMAL = 1,
            UPHZS_HOT = 2,
            UPHZS_PRESSED = 3,
            UPHZS_DISABLED = 4,
        }

        enum UxThemeUPStates
        {
            UPS_NORMAL = 1,
            UPS_HOT = 2,
            UPS_PRESSED = 3,
            UPS_DISABLED = 4,
        }

        enum UxThemeVertScrollStates
        {
            VSS_NORMAL = 1,
            VSS_HOT = 2,
            VSS_PUSHED = 3,
            VSS_DISABLED = 4,
        }

        enum UxThemeVertThumbStates
        {
            VTS_NORMAL = 1,
            VTS_HOT = 2,
            VTS_PUSHED = 3,
            VTS_DISABLED = 4,
        }

        /// <summary>
        /// Parts of the "Window" class, the class WindowUxTheme opens, numbered 1 through 37.
        /// </summary>
        enum UxThemeWindowParts
        {
            WP_CAPTION = 1,
            WP_SMALLCAPTION = 2,
            WP_MINCAPTION = 3,
            WP_SMALLMINCAPTION = 4,
            WP_MAXCAPTION = 5,
            WP_SMALLMAXCAPTION = 6,
            WP_FRAMELEFT = 7,
            WP_FRAMERIGHT = 8,
            WP_FRAMEBOTTOM = 9,
            WP_SMALLFRAMELEFT = 10,
            WP_SMALLFRAMERIGHT = 11,
            WP_SMALLFRAMEBOTTOM = 12,
            WP_SYSBUTTON = 13,
            WP_MDISYSBUTTON = 14,
            WP_MINBUTTON = 15,
            WP_MDIMINBUTTON = 16,
            WP_MAXBUTTON = 17,
            WP_CLOSEBUTTON = 18,
            WP_SMALLCLOSEBUTTON = 19,
            WP_MDICLOSEBUTTON = 20,
            WP_RESTOREBUTTON = 21,
            WP_MDIRESTOREBUTTON = 22,
            WP_HELPBUTTON = 23,
            WP_MDIHELPBUTTON = 24,
            WP_HORZSCROLL = 25,
            WP_HORZTHUMB = 26,
            WP_VERTSCROLL = 27,
            WP_VERTTHUMB = 28,
            WP_DIALOG = 29,
            WP_CAPTIONSIZINGTEMPLATE = 30,
            WP_SMALLCAPTIONSIZINGTEMPLATE = 31,
            WP_FRAMELEFTSIZINGTEMPLATE = 32,
            WP_SMALLFRAMELEFTSIZINGTEMPLATE = 33,
            WP_FRAMERIGHTSIZINGTEMPLATE = 34,
            WP_SMALLFRAMERIGHTSIZINGTEMPLATE = 35,
            WP_FRAMEBOTTOMSIZINGTEMPLATE = 36,
            WP_SMALLFRAMEBOTTOMSIZINGTEMPLATE = 37,
        }
        #endregion

        #region Fields
        /// <summary>
        /// Set once in the constructor and never null afterwards; its Handle is used to open theme
        /// data and it is invalidated after a theme change.
        /// </summary>
        private readonly Control m_control = null;

        /// <summary>
        /// Since the theme needs to be opened only once, it is saved at class instance construction time.
        /// 
        /// If the control this class wraps is deleted, the handle must be closed, and on recreation
        /// (clicking on visible/invisible checkbox of a control container is enough) a new theme data
        /// must be opened.
        /// </summary>
        private IntPtr m_themeHandle = IntPtr.Zero;

        /// <summary>
        /// The class list passed to OpenThemeData, for example "TREEVIEW"; it is never null or
        /// empty after construction.
        /// </summary>
        private readonly string m_controlTypeName = string.Empty;
        #endregion

        #region Constructor, destructor & IDisposable
        /// <summary>
        /// Both fields must be assigned before OpenTheme runs, because it reads them. An empty name
        /// is rejected with ArgumentNullException just like null.
        /// </summary>
        public UxTheme( Control control, string controlTypeName )
        {
            if( control == null )
                throw new ArgumentNullException( "control" );

            if( string.IsNullOrEmpty( controlTypeName ) )
                throw new ArgumentNullException( "controlTypeName" );

            m_control = control;
            m_controlTypeName = controlTypeName;
            // Reading the control's Handle inside OpenTheme creates the window handle if it does
            // not exist yet, so a theme can be opened for a control that has not been shown.
            OpenTheme();
        }

        /// <summary>
        /// Close the theme when finished.
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing, because CloseTheme zeroes the handle after closing it.
            CloseTheme();
        }
        #endregion

        #region Theme manipulating methods

        /// <summary>
        /// Open the theme by using the Control and Type passed into the constructor
        /// </summary>
        private void OpenTheme()
        {                        
            // Closing first means that reopening after a theme change does not hold on to the
            // previous theme handle.
            CloseTheme();
            // The result can be IntPtr.Zero, for example with visual styles off, and ThemeHandle
            // then returns zero as well.
            m_themeHandle = OpenThemeData( m_control.Handle, m_controlTypeName );            
        }

        /// <summary>
        /// Close the theme
        /// </summary>
        private void CloseTheme()
        {
            // The zero check skips the native call when nothing is open, such as after Dispose or
            // when OpenThemeData returned zero.
            if( m_themeHandle != IntPtr.Zero )
            {
                CloseThemeData( m_themeHandle );
                // Resetting the field lets later CloseTheme calls and ThemeHandle readers see that
                // no theme is held.
                m_themeHandle = IntPtr.Zero;
            }
        }
        #endregion

        /// <summary>
        /// This runs only while the instance is registered through Application.AddMessageFilter,
        /// and it then sees messages for every window on that thread's message loop. Returning true
        /// keeps a message from being dispatched.
        /// </summary>
        public bool PreFilterMessage( ref Message message )
        {
            bool stopProcessing = false;

            switch( message.Msg )
            {
                // If the them changes, open theme again!
                case UxTheme.ThemeChangedWindowsMessage:
                    // The old handle refers to the previous theme's data, so it is replaced.
                    // Invalidate makes the control repaint with the new theme, and true consumes
                    // the message.
                    OpenTheme();
                    m_control.Invalidate();
                    stopProcessing = true;
                    break;
            }

            // Every message other than the theme change returns false and is dispatched normally.
            return ( stopProcessing );
        }

        /// <summary>
        /// Static, so callers such as WindowUxTheme.EnableTexture can check theming without an
        /// instance; it is true only when the application is themed and a theme is active.
        /// </summary>
        public static bool IsActive
        {
            get
            {
                return ( IsAppThemed() && IsThemeActive() );
            }
        }

        protected Control Control
        {
            get
            {
                return ( m_control );
            }
        }

        /// <summary>
        /// May be IntPtr.Zero, and it changes after each theme change, so subclasses read it at
        /// each draw, as DrawGlyph does, rather than keeping a copy.
        /// </summary>
        protected IntPtr ThemeHandle
        {
            get
            {
                return ( m_themeHandle );
            }
        }
    }
}
