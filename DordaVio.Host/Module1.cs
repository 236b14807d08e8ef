/*
 * Connects native host callbacks to managed UI code. Most container, persistence and paint hooks
 * do nothing or return fixed values. The color entry points unpack native color values laid out as
 * 0x00BBGGRR into WinForms and WPF colors. UpdateWinFormsColorScheme writes into the shared static
 * ColorScheme. UpdateWpfTheme forwards to ApplyWpfTheme, and SetThemeColorAndBrush refreshes a
 * Color/Brush resource pair only when its cached value changed or the theme is not yet
 * initialized.
 */
using System.Windows;
using System.Windows.Media;

using DordaVio.Toolbox;
using DordaVio.Toolbox.Displays;

internal partial class Module1
{
    internal static unsafe void ResetControlLocator(CDotNetControlLocator* locator)
    {
    }

    internal static unsafe void OnContainerActivate(CBaseDotNetContainerView* view, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bActivate)
    {
    }

    internal static unsafe void OnContainerDeactivate(CBaseDotNetContainerView* view)
    {
    }

    internal static unsafe void OnContainerInit(CBaseDotNetContainerView* view)
    {
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsContainerViewActive(CBaseDotNetContainerView* view)
    {
        // Callers always get false, whatever view pointer is passed.
        return false;
    }

    internal static unsafe void OnContainerEnterHelp(CBaseDotNetContainerView* view, int bEnterHelp)
    {
    }

    internal static unsafe void OnContainerExitHelp(CBaseDotNetContainerView* view)
    {
    }

    internal static unsafe int QueryPersistStorageStatus(CPersistStorageTbxImpl* storageImpl)
    {
        // Like the other persistence and ADM wrapper hooks below, this returns 0 without reading
        // or touching the storage arguments.
        return 0;
    }

    internal static unsafe int ResetPersistStorage(CPersistStorageTbxImpl* storageImpl)
    {
        return 0;
    }

    internal static unsafe int InitPersistStorageLoad(CPersistStorageTbxImpl* storageImpl, IStorage* storage, int flags)
    {
        return 0;
    }

    internal static unsafe int InitPersistStorageNew(CPersistStorageTbxImpl* storageImpl, IStorage* storage)
    {
        return 0;
    }

    internal static unsafe int SavePersistStorage(CPersistStorageTbxImpl* storageImpl)
    {
        return 0;
    }

    internal static unsafe int SaveAdmWrapperAs(CDotNetADMWrapper* wrapper, IStorage* pStgNew)
    {
        return 0;
    }

    internal static unsafe int SaveAdmWrapper(CDotNetADMWrapper* wrapper)
    {
        return 0;
    }

    internal static void UpdateWinFormsColorScheme([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bIsDarkMode, uint clrBack, uint clrFore, uint clrHighlight, uint clrHighlightText, uint clrChecked, uint clrBorder, uint clrGrayText, uint clrScrollBar, uint clrMenu)
    {
        // Each property is overwritten on every call; no previous value is compared or kept.
        ColorScheme.IsDarkMode = bIsDarkMode;
        // The low byte is red, the next byte is green and the third is blue; the top byte is
        // discarded and alpha is forced to 255. For example, 0x00332211 becomes R=0x11, G=0x22,
        // B=0x33.
        ColorScheme.BackColor = System.Drawing.Color.FromArgb(255, (int)(clrBack & 0xFF), (int)((clrBack >> 8) & 0xFF), (int)((clrBack >> 16) & 0xFF));
        ColorScheme.ForeColor = System.Drawing.Color.FromArgb(255, (int)(clrFore & 0xFF), (int)((clrFore >> 8) & 0xFF), (int)((clrFore >> 16) & 0xFF));
        ColorScheme.HighlightColor = System.Drawing.Color.FromArgb(255, (int)(clrHighlight & 0xFF), (int)((clrHighlight >> 8) & 0xFF), (int)((clrHighlight >> 16) & 0xFF));
        ColorScheme.HighlightTextColor = System.Drawing.Color.FromArgb(255, (int)(clrHighlightText & 0xFF), (int)((clrHighlightText >> 8) & 0xFF), (int)((clrHighlightText >> 16) & 0xFF));
        ColorScheme.CheckedColor = System.Drawing.Color.FromArgb(255, (int)(clrChecked & 0xFF), (int)((clrChecked >> 8) & 0xFF), (int)((clrChecked >> 16) & 0xFF));
        ColorScheme.BorderColor = System.Drawing.Color.FromArgb(255, (int)(clrBorder & 0xFF), (int)((clrBorder >> 8) & 0xFF), (int)((clrBorder >> 16) & 0xFF));
        ColorScheme.GrayTextColor = System.Drawing.Color.FromArgb(255, (int)(clrGrayText & 0xFF), (int)((clrGrayText >> 8) & 0xFF), (int)((clrGrayText >> 16) & 0xFF));
        ColorScheme.ScrollBarColor = System.Drawing.Color.FromArgb(255, (int)(clrScrollBar & 0xFF), (int)((clrScrollBar >> 8) & 0xFF), (int)((clrScrollBar >> 16) & 0xFF));
        ColorScheme.MenuColor = System.Drawing.Color.FromArgb(255, (int)(clrMenu & 0xFF), (int)((clrMenu >> 8) & 0xFF), (int)((clrMenu >> 16) & 0xFF));
    }

    internal static unsafe void OnWinFormsPaint(CWinFormsView* view, CDC* dc)
    {
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsWinFormsControl(CWinFormsControlHostView* view, object obj)
    {
        // The result is true for any subclass of System.Windows.Forms.Control and false for null
        // or for any other type.
        return obj is System.Windows.Forms.Control;
    }

    internal static unsafe System.Drawing.Color ConvertColorRefToWinForms(CWinFormsControlHostView* view, uint clr)
    {
        // The three-argument FromArgb yields an opaque color, so this matches the unpacking in
        // UpdateWinFormsColorScheme. For example, 0x000000FF gives pure red.
        return System.Drawing.Color.FromArgb((int)(clr & 0xFF), (int)((clr >> 8) & 0xFF), (int)((clr >> 16) & 0xFF));
    }

    internal static unsafe int GetWinFormsBackgroundMode(CWinFormsControlHostView* view, CDC* dc)
    {
        // The value is constant and does not depend on the device context.
        return 1;
    }

    internal static NativeLicenseLevel MapLicenseLevel(LicenseLevel eLevel)
    {
        const int HighestMappedLevel = 4;

        // The cast relies on both enums sharing numeric values 0 through 4.
        int level = (int)eLevel;
        // Out-of-range values map to the zero value of NativeLicenseLevel. For example, -1 or 5
        // gives default, while 3 maps directly to (NativeLicenseLevel)3.
        if (level < 0 || level > HighestMappedLevel)
        {
            return default(NativeLicenseLevel);
        }
        return (NativeLicenseLevel)level;
    }

    internal static unsafe void OnWpfPaint(CWpfControlHostView* view, CDC* dc)
    {
    }

    internal static unsafe void ApplyWpfFont(CWpfControlHostView* view, uint clrBack, uint clrFore, uint clrGrid, HFONT__* hFont)
    {
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsWpfControl(CWpfControlHostView* view, object obj)
    {
        // Only Control-derived WPF elements match, so plain FrameworkElements such as panels, and
        // null, return false.
        return obj is System.Windows.Controls.Control;
    }

    internal static unsafe int GetWpfBackgroundMode(CWpfControlHostView* view, CDC* pDC)
    {
        return 1;
    }

    internal static unsafe void UpdateWpfTheme(uint clrBack, uint clrFore, uint clrGrid, uint clrHighlight, uint clrHighlightText, uint clrBorder, uint clrGrayText, uint clrScrollBar, uint clrMenuBack, uint clrMenuFore, uint clrAppBackground, uint clrAccent, HFONT__* hFont)
    {
        // All arguments, including the font handle, are passed through unchanged.
        ApplyWpfTheme(clrBack, clrFore, clrGrid, clrHighlight, clrHighlightText, clrBorder, clrGrayText, clrScrollBar, clrMenuBack, clrMenuFore, clrAppBackground, clrAccent, hFont);
    }

    internal static unsafe void SetThemeColorAndBrush(ResourceDictionary theme, string themeColor, string themeBrush, uint* m_clr, uint clr, byte alpha)
    {
        // The first call before ThemeInitialized is set always writes. After that, the dictionary
        // is touched only when the incoming value differs from the cached value that m_clr points
        // to.
        if (!ThemeInitialized || clr != *m_clr)
        {
            // The byte casts take bits 0–7 as red, 8–15 as green and 16–23 as blue. For example,
            // clr 0x00C08040 with alpha 255 gives R=0x40, G=0x80, B=0xC0.
            Color color = Color.FromArgb(alpha, (byte)clr, (byte)(clr >> 8), (byte)(clr >> 16));
            // Both keys are written so that consumers of either the Color or the Brush resource
            // see the same value. A new brush is created on every change.
            theme[themeColor] = color;
            theme[themeBrush] = new SolidColorBrush(color);
            *m_clr = clr;
        }
    }
}
