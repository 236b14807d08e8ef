using System.Drawing;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays {
  /// <summary>Provides the configurable colors of the color scheme.</summary>
  public static class ColorScheme {
    /// <summary>
    /// All colors start from the Windows system colors, so until a caller assigns a value the
    /// scheme follows the current system theme.
    /// </summary>
    private static bool s_isDarkMode = false;
    private static Color s_foreColor = SystemColors.WindowText;
    private static Color s_backColor = SystemColors.Window;
    private static Color s_highlightColor = SystemColors.Highlight;
    private static Color s_highlightTextColor = SystemColors.HighlightText;
    private static Color s_checkedColor = SystemColors.MenuHighlight;
    private static Color s_borderColor = SystemColors.ActiveBorder;
    private static Color s_grayTextColor = SystemColors.GrayText;
    private static Color s_scrollBarColor = SystemColors.ScrollBar;
    private static Color s_menuColor = SystemColors.Menu;

    /// <summary>Gets or sets a value that indicates whether dark mode colors should be used.</summary>
    public static bool IsDarkMode {
      get {
        return s_isDarkMode;
      }
      set {
        // The event fires only on an actual change; setting the current value again raises
        // nothing.
        if (s_isDarkMode != value) {
          s_isDarkMode = value;

          // The field is updated before the event fires, so handlers that read IsDarkMode already
          // see the new value.
          OnIsDarkModeChanged();
        }
      }
    }

    /// <summary>Occurs when the <see cref="IsDarkMode"/> property value changes.</summary>
    public static event System.EventHandler IsDarkModeChanged;

    /// <summary>Raises the <see cref="IsDarkModeChanged"/> event.</summary>
    private static void OnIsDarkModeChanged() {
      // The sender is always null because the class is static; handlers must not rely on the
      // sender to find the source.
      if(IsDarkModeChanged != null) {
        IsDarkModeChanged(null, System.EventArgs.Empty);
      }
    }

    /// <summary>Gets or sets the foreground color.</summary>
    public static Color ForeColor {
      get {
        return s_foreColor;
      }
      set {
        // Color equality compares the ARGB value and the known-color name, so a named system color
        // and an identical ARGB color count as different and still raise the event.
        if(s_foreColor!=value) {
          s_foreColor = value;

          // Handlers run synchronously on the caller's thread, after the field already holds the
          // new color.
          OnForeColorChanged();
        }
      }
    }

    /// <summary>Occurs when the <see cref="ForeColor"/> property value changes.</summary>
    public static event System.EventHandler ForeColorChanged;

    /// <summary>Raises the <see cref="ForeColorChanged"/> event.</summary>
    private static void OnForeColorChanged() {
      if(ForeColorChanged != null) {
        ForeColorChanged(null, System.EventArgs.Empty);
      }
    }

    /// <summary>Gets or sets the background color.</summary>
    public static Color BackColor {
      get {
        return s_backColor;
      }
      set {
        // Each color property follows the same pattern: compare, assign, then notify, so repeated
        // assignments of the same value are cheap and silent.
        if(s_backColor!=value) {
          s_backColor = value;

          OnBackColorChanged();
        }
      }
    }

    /// <summary>Occurs when the <see cref="BackColor"/> property value changes.</summary>
    public static event System.EventHandler BackColorChanged;

    /// <summary>Raises the <see cref="BackColorChanged"/> event.</summary>
    private static void OnBackColorChanged() {
      if(BackColorChanged != null) {
        BackColorChanged(null, System.EventArgs.Empty);
      }
    }

    /// <summary>Gets or sets the highlight color.</summary>
    public static Color HighlightColor {
      get {
        return s_highlightColor;
      }
      set {
        if(s_highlightColor!=value) {
          s_highlightColor = value;

          OnHighlightColorChanged();
        }
      }
    }

    /// <summary>Occurs when the <see cref="HighlightColor"/> property value changes.</summary>
    public static event System.EventHandler HighlightColorChanged;

    /// <summary>Raises the <see cref="HighlightColorChanged"/> event.</summary>
    private static void OnHighlightColorChanged() {
      if(HighlightColorChanged != null) {
        HighlightColorChanged(null, System.EventArgs.Empty);
      }
    }

    /// <summary>Gets or sets the highlighted text color.</summary>
    public static Color HighlightTextColor {
      get {
        return s_highlightTextColor;
      }
      set {
        if(s_highlightTextColor!=value) {
          s_highlightTextColor = value;

          OnHighlightTextColorChanged();
        }
      }
    }

    /// <summary>Occurs when the <see cref="HighlightTextColor"/> property value changes.</summary>
    public static event System.EventHandler HighlightTextColorChanged;

    /// <summary>Raises the <see cref="HighlightTextColorChanged"/> event.</summary>
    private static void OnHighlightTextColorChanged() {
      if(HighlightTextColorChanged != null) {
        HighlightTextColorChanged(null, System.EventArgs.Empty);
      }
    }

    /// <summary>Gets or sets the checked color.</summary>
    public static Color CheckedColor {
      get {
        return s_checkedColor;
      }
      set {
        if(s_checkedColor!=value) {
          s_checkedColor = value;

          OnCheckedColorChanged();
        }
      }
    }

    /// <summary>Occurs when the <see cref="CheckedColor"/> property value changes.</summary>
    public static event System.EventHandler CheckedColorChanged;

    /// <summary>Raises the <see cref="CheckedColorChanged"/> event.</summary>
    private static void OnCheckedColorChanged() {
      if(CheckedColorChanged != null) {
        CheckedColorChanged(null, System.EventArgs.Empty);
      }
    }

    /// <summary>Gets or sets the border color.</summary>
    public static Color BorderColor {
      get {
        return s_borderColor;
      }
      set {
        if(s_borderColor!=value) {
          s_borderColor = value;

          OnBorderColorChanged();
        }
      }
    }

    /// <summary>Occurs when the <see cref="BorderColor"/> property value changes.</summary>
    public static event System.EventHandler BorderColorChanged;

    /// <summary>Raises the <see cref="BorderColorChanged"/> event.</summary>
    private static void OnBorderColorChanged() {
      if(BorderColorChanged != null) {
        BorderColorChanged(null, System.EventArgs.Empty);
      }
    }

    /// <summary>Gets or sets the gray text color.</summary>
    public static Color GrayTextColor {
      get {
        return s_grayTextColor;
      }
      set {
        if(s_grayTextColor!=value) {
          s_grayTextColor = value;

          OnGrayTextColorChanged();
        }
      }
    }

    /// <summary>Occurs when the <see cref="GrayTextColor"/> property value changes.</summary>
    public static event System.EventHandler GrayTextColorChanged;

    /// <summary>Raises the <see cref="GrayTextColorChanged"/> event.</summary>
    private static void OnGrayTextColorChanged() {
      if(GrayTextColorChanged != null) {
        GrayTextColorChanged(null, System.EventArgs.Empty);
      }
    }

    /// <summary>Gets or sets the scroll bar color.</summary>
    public static Color ScrollBarColor {
      get {
        return s_scrollBarColor;
      }
      set {
        if(s_scrollBarColor!=value) {
          s_scrollBarColor = value;

          OnScrollBarColorChanged();
        }
      }
    }

    /// <summary>Occurs when the <see cref="ScrollBarColor"/> property value changes.</summary>
    public static event System.EventHandler ScrollBarColorChanged;

    /// <summary>Raises the <see cref="ScrollBarColorChanged"/> event.</summary>
    private static void OnScrollBarColorChanged() {
      if(ScrollBarColorChanged != null) {
        ScrollBarColorChanged(null, System.EventArgs.Empty);
      }
    }

    /// <summary>Gets or sets the menu color.</summary>
    public static Color MenuColor {
      get {
        return s_menuColor;
      }
      set {
        // MenuColor is read each time a context menu opens and by the renderer's color table, so a
        // change shows the next time a menu is drawn.
        if (s_menuColor != value) {
          s_menuColor = value;

          OnMenuColorChanged();
        }
      }
    }

    /// <summary>Occurs when the <see cref="MenuColor"/> property value changes.</summary>
    public static event System.EventHandler MenuColorChanged;

    /// <summary>Raises the <see cref="MenuColorChanged"/> event.</summary>
    private static void OnMenuColorChanged() {
      if (MenuColorChanged != null) {
        MenuColorChanged(null, System.EventArgs.Empty);
      }
    }
  }
}
