/*
 * A context menu whose colors come from ColorScheme. Each time it is shown, UpdateColors copies
 * ForeColor and MenuColor onto the strip and, recursively, onto every item and nested drop-down
 * item. A shared renderer, built on a shared color table, draws text, arrows, check marks and
 * separators; selected items use HighlightTextColor and the rest use ForeColor. The color table
 * reads ColorScheme properties each time they are queried, so the colors are picked up at show or
 * paint time rather than through ColorScheme change events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays {

  /// <summary>Represents a context menu with a color scheme.</summary>
  public class ColorSchemeContextMenuStrip: ContextMenuStrip {
    /// <summary>Initializes a new instance of the <see cref="ColorSchemeContextMenuStrip"/> class.</summary>
    public ColorSchemeContextMenuStrip() {
      // All instances share one renderer object, so the rendering overrides below apply to every
      // menu of this type.
      Renderer = ColorSchemeRenderer.Instance;
      ShowCheckMargin = false;
    }

    /// <summary>Initializes a new instance of the <see cref="ColorSchemeContextMenuStrip"/> class with
    /// the specified menu items.</summary>
    public ColorSchemeContextMenuStrip(ToolStripItem[] menuItems): this() {
      // The parameterless constructor runs first, so the renderer and check margin are already set
      // when the items are added.
      Items.AddRange(menuItems);
    }

    /// <inheritdoc cref="ContextMenuStrip.SetVisibleCore"/>
    protected override void SetVisibleCore(bool visible) {
      // Colors are refreshed only when the menu is about to appear, so ColorScheme changes made
      // while it is hidden take effect on the next show.
      if(visible) {
        UpdateColors();
      }

      base.SetVisibleCore(visible);
    }

    /// <summary>Updates the configured colors.</summary>
    private void UpdateColors() {
      ForeColor = ColorScheme.ForeColor;
      // The menu background comes from MenuColor, not from ColorScheme.BackColor.
      BackColor = ColorScheme.MenuColor;

      // Items take the strip's colors just assigned above, so these two assignments must stay
      // before the loop.
      foreach(ToolStripItem item in Items) {
        item.BackColor = BackColor;
        item.ForeColor = ForeColor;

        // ToolStripRadioCheckMenuItem derives from ToolStripMenuItem, so radio items are descended
        // into as well.
        ToolStripMenuItem subMenu = item as ToolStripMenuItem;
        if (subMenu != null)
          UpdateColors(subMenu);
      }
    }

    /// <summary>Updates the configured colors.</summary>
    private void UpdateColors(ToolStripMenuItem subMenu) {
      // Recurses once per level of menu nesting, applying the top-level strip's colors at every
      // depth.
      foreach(ToolStripItem item in subMenu.DropDownItems) {
        item.BackColor = BackColor;
        item.ForeColor = ForeColor;

        ToolStripMenuItem subMenu2 = item as ToolStripMenuItem;
        if (subMenu2 != null)
          UpdateColors(subMenu2);
      }
    }

    /// <summary>Provides customized rendering.</summary>
    private class ColorSchemeRenderer: ToolStripProfessionalRenderer {
      /// <summary>
      /// Created on the first read of Instance and kept from then on.
      /// </summary>
      private static ColorSchemeRenderer s_instance;

      private ColorSchemeRenderer(): base(ColorSchemeColorTable.Instance) {
      }

      /// <summary>Gets the singleton instance of the <see cref="ColorSchemeRenderer"/> class.</summary>
      public static new ColorSchemeRenderer Instance {
        get {
          if(s_instance == null) {
            s_instance = new ColorSchemeRenderer();
          }

          return s_instance;
        }
      }

      /// <inheritdoc cref="ToolStripProfessionalRenderer.OnRenderItemText"/>
      protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e) {
        // Selected items are painted on HighlightColor (MenuItemSelected), so their text switches
        // to HighlightTextColor. The value is stored on the item and persists until the next
        // render.
        e.Item.ForeColor = e.Item.Selected ? ColorScheme.HighlightTextColor : ColorScheme.ForeColor;
        base.OnRenderItemText(e);
      }

      /// <inheritdoc cref="ToolStripProfessionalRenderer.OnRenderArrow"/>
      protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e) {
        // Submenu arrows follow the same selected and unselected color rule as the item text.
        e.ArrowColor = e.Item.Selected ? ColorScheme.HighlightTextColor : ColorScheme.ForeColor;
        base.OnRenderArrow(e);
      }

      /// <inheritdoc cref="ToolStripProfessionalRenderer.OnRenderItemCheck"/>
      protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e) {
        // The glyph origin is offset 6 pixels right and down from the image rectangle, and both
        // glyphs fit within a 7x7 pixel box starting there.
        int x = e.ImageRectangle.X+6;
        int y = e.ImageRectangle.Y+6;

        Color color = e.Item.Selected ? ColorScheme.HighlightTextColor : ColorScheme.ForeColor;

        // Radio items get a filled 6x6 circle; all other items get the pixel check mark below.
        if(e.Item is ToolStripRadioCheckMenuItem) {
          using(Pen borderPen = new Pen(color))
          using(Brush checkBrush = new SolidBrush(color)) {
            e.Graphics.DrawEllipse(borderPen, new Rectangle(x, y, 6, 6));
            e.Graphics.FillEllipse(checkBrush, new Rectangle(x, y, 6, 6));
          }
        } else {
          // While the device context is held, the Graphics object must not be used; it is released
          // once the last pixel has been set.
          IntPtr hdc = e.Graphics.GetHdc();

          // GDI expects a COLORREF laid out as 0x00BBGGRR, and alpha is dropped. For example,
          // R=0x12, G=0x34, B=0x56 gives 0x00563412.
          uint value = (uint)color.B<<16 | (uint)color.G<<8 | color.R;
          // Seven columns of three pixels each: the columns step down from x+0 to x+2, where the
          // bottom reaches y+6, then step up to x+6, where the top reaches y+0. Together they form
          // a check mark.
          GDI.SetPixel(hdc, x+0, y+2, value);
          GDI.SetPixel(hdc, x+0, y+3, value);
          GDI.SetPixel(hdc, x+0, y+4, value);
          GDI.SetPixel(hdc, x+1, y+3, value);
          GDI.SetPixel(hdc, x+1, y+4, value);
          GDI.SetPixel(hdc, x+1, y+5, value);
          GDI.SetPixel(hdc, x+2, y+4, value);
          GDI.SetPixel(hdc, x+2, y+5, value);
          GDI.SetPixel(hdc, x+2, y+6, value);
          GDI.SetPixel(hdc, x+3, y+3, value);
          GDI.SetPixel(hdc, x+3, y+4, value);
          GDI.SetPixel(hdc, x+3, y+5, value);
          GDI.SetPixel(hdc, x+4, y+2, value);
          GDI.SetPixel(hdc, x+4, y+3, value);
          GDI.SetPixel(hdc, x+4, y+4, value);
          GDI.SetPixel(hdc, x+5, y+1, value);
          GDI.SetPixel(hdc, x+5, y+2, value);
          GDI.SetPixel(hdc, x+5, y+3, value);
          GDI.SetPixel(hdc, x+6, y+0, value);
          GDI.SetPixel(hdc, x+6, y+1, value);
          GDI.SetPixel(hdc, x+6, y+2, value);

          e.Graphics.ReleaseHdc(hdc);
        }
      }

      /// <inheritdoc cref="ToolStripProfessionalRenderer.OnRenderSeparator"/>
      protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e) {
        // This becomes true only for a horizontal ToolStripSeparator whose parent is a
        // ToolStripDropDownMenu, and it gates the 2-pixel side inset below.
        bool isHorizontal = false;

        // The rectangle is in item-local coordinates, starting at 0,0 with the item's size.
        Rectangle rect = new Rectangle(Point.Empty, e.Item.Size);
        using(Pen pen = new Pen(ColorScheme.BorderColor)) {
                    if (e.Item is ToolStripSeparator) {
                        if (e.Vertical) {
                            // vertical separators when not on a dropdown look like lines in a toolstrip
                            if (!e.Item.IsOnDropDown) {
                                // The line is shortened by 3 pixels at each end; Math.Max keeps
                                // the height from going negative. For example, a height of 4
                                // becomes 0.
                                rect.Y += 3;
                                rect.Height = Math.Max(0, rect.Height - 6);
                            }
                        } else {
                            // horizontal separator
                            // due to optimizations made by ToolStripDropDownMenu, reuse separators.  
                            // its possible the label is a different size to the regular items,
                            // if so we should treat it as a normal item (i.e no hot implications)               
                            isHorizontal = (e.Item.GetCurrentParent() is ToolStripDropDownMenu);
                        }
                    }

                    // Example: Y=0 and Height=20 inflate to Y=2 and Height=16, so the line runs
                    // from 2 to 17 at x = Width/2.
                    if (e.Vertical) {
                        // draw a vertical line
                        if (rect.Height >= 4) // 2 pixels on either end
                            rect.Inflate(0, -2);

                        int x = rect.Width / 2;

                        e.Graphics.DrawLine(pen, x, rect.Top, x, rect.Bottom - 1);

                    } else {
                        // draw a horizontal line
                        if (isHorizontal && rect.Width >= 4) // 2 pixels on either side
                            rect.Inflate(-2, 0);

                        // The line sits at the vertical midpoint; for example, a height of 7 gives
                        // y=3.
                        int y = rect.Height / 2;

                        e.Graphics.DrawLine(pen, rect.Left, y, rect.Right - 1, y);
                    }
        }
      }
    }

    /// <summary>Provides colors for all states.</summary>
    private class ColorSchemeColorTable: ProfessionalColorTable {
      /// <summary>
      /// Created on the first read of Instance; the renderer's base constructor is its only caller
      /// here.
      /// </summary>
      private static ColorSchemeColorTable s_instance;

      private ColorSchemeColorTable() {
        // With UseSystemColors false, ProfessionalColorTable returns the overridden colors below
        // instead of system colors.
        UseSystemColors = false;
      }

      /// <summary>Gets the singleton instance of the <see cref="ColorSchemeColorTable"/> class.</summary>
      public static ColorSchemeColorTable Instance {
        get {
          if(s_instance == null) {
            s_instance = new ColorSchemeColorTable();
          }

          return s_instance;
        }
      }

      /// <summary>
      /// Each getter reads ColorScheme when the renderer queries it, so color changes appear on the
      /// next paint without rebuilding the table.
      /// </summary>
      public override Color ButtonCheckedGradientBegin => ColorScheme.MenuColor;
      public override Color ButtonCheckedGradientEnd => ColorScheme.MenuColor;
      public override Color ButtonCheckedGradientMiddle => ColorScheme.MenuColor;
      public override Color ButtonCheckedHighlight => ColorScheme.HighlightColor;
      /// <summary>
      /// Transparent pressed, selected and check backgrounds add no extra fill, leaving the glyph
      /// from OnRenderItemCheck as the only check indicator.
      /// </summary>
      public override Color ButtonCheckedHighlightBorder => Color.Transparent;
      public override Color ButtonPressedBorder => Color.Transparent;
      public override Color ButtonPressedGradientBegin => Color.Transparent;
      public override Color ButtonPressedGradientEnd => Color.Transparent;
      public override Color ButtonPressedGradientMiddle => Color.Transparent;
      public override Color ButtonPressedHighlight => Color.Transparent;
      public override Color ButtonPressedHighlightBorder => Color.Transparent;
      public override Color ButtonSelectedBorder => Color.Transparent;
      public override Color ButtonSelectedGradientBegin => Color.Transparent;
      public override Color ButtonSelectedGradientEnd => Color.Transparent;
      public override Color ButtonSelectedGradientMiddle => Color.Transparent;
      public override Color ButtonSelectedHighlight => Color.Transparent;
      public override Color ButtonSelectedHighlightBorder => Color.Transparent;
      public override Color CheckBackground => Color.Transparent;
      public override Color CheckSelectedBackground => Color.Transparent;
      public override Color CheckPressedBackground => Color.Transparent;
      /// <summary>
      /// A transparent image margin lets the column blend into the MenuColor drop-down background.
      /// </summary>
      public override Color ImageMarginGradientBegin => Color.Transparent;
      public override Color ImageMarginGradientEnd => Color.Transparent;
      public override Color ImageMarginGradientMiddle => Color.Transparent;
      public override Color ImageMarginRevealedGradientBegin => Color.Transparent;
      public override Color ImageMarginRevealedGradientEnd => Color.Transparent;
      public override Color ImageMarginRevealedGradientMiddle => Color.Transparent;
      public override Color MenuBorder => ColorScheme.BorderColor;
      public override Color MenuItemBorder => Color.Transparent;
      /// <summary>
      /// The selected-item fill pairs with the HighlightTextColor chosen for selected text and
      /// arrows in the renderer.
      /// </summary>
      public override Color MenuItemSelected => ColorScheme.HighlightColor;
      public override Color MenuItemSelectedGradientBegin => ColorScheme.HighlightColor;
      public override Color MenuItemSelectedGradientEnd => ColorScheme.HighlightColor;
      public override Color MenuStripGradientBegin => ColorScheme.MenuColor;
      public override Color MenuStripGradientEnd => ColorScheme.MenuColor;
      /// <summary>
      /// Separators are drawn by OnRenderSeparator with BorderColor, and these two values keep the
      /// table consistent with that.
      /// </summary>
      public override Color SeparatorDark => ColorScheme.BorderColor;
      public override Color SeparatorLight => Color.Transparent;
      public override Color ToolStripBorder => ColorScheme.BorderColor;
      public override Color ToolStripContentPanelGradientBegin => ColorScheme.MenuColor;
      public override Color ToolStripContentPanelGradientEnd => ColorScheme.MenuColor;
      public override Color ToolStripDropDownBackground => ColorScheme.MenuColor;
      public override Color ToolStripGradientBegin => ColorScheme.MenuColor;
      public override Color ToolStripGradientEnd => ColorScheme.MenuColor;
      public override Color ToolStripGradientMiddle => ColorScheme.MenuColor;
      public override Color ToolStripPanelGradientBegin => ColorScheme.MenuColor;
      public override Color ToolStripPanelGradientEnd => ColorScheme.MenuColor;
    }


  }
}
