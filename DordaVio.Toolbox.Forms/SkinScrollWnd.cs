/*
 * Wraps an existing control so that SkinScrollBar controls stand in for its native scroll bars.
 * The constructor moves the control's border, client edge, position, docking and sibling order
 * onto the wrapper, places the control inside the inner container m_wndLimit, and subclasses its
 * window procedure with HookWndProc. After the control handles WM_NCCALCSIZE, UpdateLayout places
 * the skinned bars beside its client area and shrinks m_wndLimit so the native bars are clipped.
 * After WM_ERASEBKGND, posted UpdateScrollBar calls copy native scroll state into the skinned
 * bars. Update works the other way, turning skinned bar actions into scroll messages, while
 * m_updating keeps the hook from reacting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Forms
{
    public class SkinScrollWnd : UserControl
    {
        /// <summary>
        /// Thickness of both skinned bars and of the corner square, read once from the system's
        /// vertical scroll bar width. The horizontal bar's height uses the same value.
        /// </summary>
        static readonly int s_scrollWidth = NativeMethods.GetSystemMetrics(NativeMethods.SystemMetric.SM_CXVSCROLL);

        /// <summary>
        /// Container that holds the skinned control. OnSizeChanged sizes the control to the whole
        /// client area, while UpdateLayout makes this container smaller by the bar thickness.
        /// Whatever part of the control extends past the container, including the strip where its
        /// native bars are drawn, is therefore clipped away.
        /// </summary>
        Control m_wndLimit;
        SkinScrollBar m_sbHorz;
        SkinScrollBar m_sbVert;
        /// <summary>
        /// The wrapped control, which the constructor reparents into m_wndLimit.
        /// </summary>
        readonly Control m_wndSkinned;
        /// <summary>
        /// Window procedure the control had before subclassing. HookWndProc passes every message to
        /// it first.
        /// </summary>
        readonly IntPtr m_originalWndProc;
        /// <summary>
        /// Holds the delegate whose function pointer was installed as the window procedure. Keeping
        /// it in a field stops it from being garbage collected while native code can still call it.
        /// </summary>
        readonly NativeMethods.WndProcDelegate m_wndProcDelegate;
        /// <summary>
        /// Set by UpdateLayout and read by OnPaint: which bottom corner, if any, is left empty
        /// between the two skinned bars.
        /// </summary>
        CornerType m_cornerType;
        /// <summary>
        /// True while this class itself sends messages to, or moves, the skinned control. While it
        /// is set, HookWndProc passes messages through without touching the bars or the layout.
        /// </summary>
        bool m_updating;
        enum CornerType { None, BottomLeft, BottomRight }

        /// <summary>
        /// The control must already have a parent, because its index among that parent's controls
        /// is read and the wrapper takes its place. The work runs between SuspendLayout and
        /// ResumeLayout, so the moves below are laid out once.
        /// </summary>
        public SkinScrollWnd(Control control) {
            InitializeComponent();

            SetStyle(
                ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.AllPaintingInWmPaint, true);

            m_wndSkinned = control;
            SuspendLayout();
            // DisplayRectangle is read before any style changes. Its size becomes the wrapper's
            // size, and the same rectangle shifted to the origin is the starting bounds for the
            // control inside m_wndLimit.
            System.Drawing.Rectangle rcSkinned = m_wndSkinned.DisplayRectangle;
            System.Drawing.Rectangle rcLimit = rcSkinned;
            rcLimit.Offset(-rcLimit.Left, -rcLimit.Top);

            int dwStyle = NativeMethods.GetWindowLong(m_wndSkinned, (int)NativeMethods.WindowLongFlags.GWL_STYLE);
            int dwStyleEx = NativeMethods.GetWindowLong(m_wndSkinned, (int)NativeMethods.WindowLongFlags.GWL_EXSTYLE);

            // These style bits are added to the wrapper, while the hosted control keeps its own
            // styles except for the border and client edge it loses below.
            int wrapperStyle = (int)NativeMethods.WindowStyles.WS_CHILD | 0x100;
            int wrapperStyleEx = 0;
            int iIndex;

            // The wrapper copies the control's visibility, so a hidden control stays hidden once
            // wrapped.
            if((dwStyle & (int)NativeMethods.WindowStyles.WS_VISIBLE) != 0)
                wrapperStyle |= (int)NativeMethods.WindowStyles.WS_VISIBLE;

            // The border moves from the control to the wrapper, and the control shrinks by two
            // border widths in each direction to fit inside it. For example, with a 1-pixel border
            // a 200×100 display rectangle gives a 198×98 control.
            if((dwStyle & (int)NativeMethods.WindowStyles.WS_BORDER) != 0) {
                wrapperStyle |= (int)NativeMethods.WindowStyles.WS_BORDER;
                NativeMethods.ModifyStyle(m_wndSkinned, (int)NativeMethods.WindowStyles.WS_BORDER, 0);

                int border = 2 * NativeMethods.GetSystemMetrics(NativeMethods.SystemMetric.SM_CXBORDER);
                rcLimit.Width -= border;
                rcLimit.Height -= border;
            }

            // Unlike the border and the client edge, this ex-style bit is copied to the wrapper
            // without being cleared on the control.
            if((dwStyleEx & 0x80) != 0)
                wrapperStyleEx |= 0x88;


            // Same transfer as the border but with the edge metric, so the client edge ends up on
            // the wrapper instead of the control.
            if((dwStyleEx & (int)NativeMethods.ControlStylesEx.WS_EX_CLIENTEDGE) != 0) {
                wrapperStyleEx |= (int)NativeMethods.ControlStylesEx.WS_EX_CLIENTEDGE;
                NativeMethods.ModifyStyleEx(m_wndSkinned, (int)NativeMethods.ControlStylesEx.WS_EX_CLIENTEDGE, 0);

                int edge = 2 * NativeMethods.GetSystemMetrics(NativeMethods.SystemMetric.SM_CXEDGE);
                rcLimit.Width -= edge;
                rcLimit.Height -= edge;
            }

            NativeMethods.ModifyStyle(this, 0, wrapperStyle);
            NativeMethods.ModifyStyleEx(this, 0, wrapperStyleEx);

            // The wrapper takes over the control's place in the parent's layout. The control loses
            // its docking and anchoring so its new container does not dock or stretch it.
            Location = m_wndSkinned.Location;
            Size = rcSkinned.Size;
            Dock = m_wndSkinned.Dock;
            Anchor = m_wndSkinned.Anchor;

            m_wndSkinned.Dock = DockStyle.None;
            m_wndSkinned.Anchor = AnchorStyles.None;
            m_wndSkinned.SetBounds(rcLimit.X, rcLimit.Y, rcLimit.Width, rcLimit.Height);
            // The control's index is recorded before removal and then given to the wrapper, so the
            // wrapper sits where the control did among its siblings.
            Control parent = m_wndSkinned.Parent;
            iIndex = parent.Controls.IndexOf(m_wndSkinned);

            parent.Controls.Remove(m_wndSkinned);
            m_wndLimit.Controls.Add(m_wndSkinned);
            parent.Controls.Add(this);
            parent.Controls.SetChildIndex(this, iIndex);

            // Installs HookWndProc as the control's window procedure. The previous procedure is
            // returned and kept so messages can be chained to it.
            m_wndProcDelegate = HookWndProc;
            m_originalWndProc = NativeMethods.SetWindowLongPtr(m_wndSkinned,
                                                               (int)NativeMethods.WindowLongFlags.GWL_WNDPROC,
                                                               Marshal.GetFunctionPointerForDelegate(m_wndProcDelegate));

            ResumeLayout();
        }

        /// <summary>
        /// Must run before the rest of the constructor, which adds the control to m_wndLimit.
        /// </summary>
        void InitializeComponent()
        {
            this.m_wndLimit = new System.Windows.Forms.Control();
            this.m_sbHorz = new DordaVio.Toolbox.Forms.SkinScrollBar();
            this.m_sbVert = new DordaVio.Toolbox.Forms.SkinScrollBar();
            this.SuspendLayout();
            // 
            // m_wndLimit
            // 
            this.m_wndLimit.Margin = new System.Windows.Forms.Padding(0);
            this.m_wndLimit.Padding = new System.Windows.Forms.Padding(0);
            this.m_wndLimit.Anchor = AnchorStyles.None;
            this.m_wndLimit.Visible = true;
            // 
            // m_sbHorz
            // 
            this.m_sbHorz.IsVertical = false;
            this.m_sbHorz.Visible = true;
            // 
            // m_sbVert
            // 
            this.m_sbVert.IsVertical = true;
            this.m_sbVert.Visible = true;
            // 
            // SkinScrollWnd
            // 
            this.Controls.Add(this.m_wndLimit);
            this.Controls.Add(this.m_sbHorz);
            this.Controls.Add(this.m_sbVert);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "SkinScrollWnd";
            this.Padding = new System.Windows.Forms.Padding(0);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Keeps m_wndLimit and the control at the full client size after a resize. UpdateLayout,
        /// which runs when the control recalculates its non-client area, then shrinks m_wndLimit to
        /// make room for the bars. Nothing is done while the client size is empty.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);

            Size sz = ClientSize;
            if(!sz.IsEmpty) {
                if((m_wndLimit != null) && m_wndLimit.Handle != IntPtr.Zero) {
                    m_wndLimit.SetBounds(0, 0, sz.Width, sz.Height);
                    if(m_wndSkinned.Handle != IntPtr.Zero)
                        m_wndSkinned.SetBounds(0, 0, sz.Width, sz.Height);
                }
            }
        }

        /// <summary>
        /// Colors set on the wrapper are pushed down to the skinned control so both show the same
        /// background. The null check matters if the event fires before the constructor assigns the
        /// control.
        /// </summary>
        protected override void OnBackColorChanged(EventArgs e) {
            if(m_wndSkinned != null)
                m_wndSkinned.BackColor = BackColor;
            base.OnBackColorChanged(e);
        }

        /// <summary>
        /// Forwards the text color the same way.
        /// </summary>
        protected override void OnForeColorChanged(EventArgs e) {
            if(m_wndSkinned != null)
                m_wndSkinned.ForeColor = ForeColor;
            base.OnForeColorChanged(e);
        }

        /// <summary>
        /// Paints only the corner square between the two bars, in the menu color, on the side
        /// chosen by UpdateLayout. With a 200×100 client area and 17-pixel bars, the bottom-right
        /// square spans x 183 to 200 and y 83 to 100.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            Rectangle rcClient = ClientRectangle;

            if(m_cornerType == CornerType.BottomLeft) {
                using(Brush brush = new SolidBrush(Displays.ColorScheme.MenuColor))
                    e.Graphics.FillRectangle(brush, rcClient.Left, rcClient.Bottom - s_scrollWidth, s_scrollWidth, s_scrollWidth);
            } else if(m_cornerType == CornerType.BottomRight) {
                using(Brush brush = new SolidBrush(Displays.ColorScheme.MenuColor))
                    e.Graphics.FillRectangle(brush, rcClient.Right - s_scrollWidth, rcClient.Bottom - s_scrollWidth, s_scrollWidth, s_scrollWidth);
            }
        }

        /// <summary>
        /// Packs two 16-bit values into one message parameter. lowPart is cast to ushort so a
        /// negative value does not sign-extend into the high half. For ThumbTrack (5) and value 300
        /// the result is 300 &lt;&lt; 16 | 5 = 0x012C0005.
        /// </summary>
        private static int MakeLong(short lowPart, short highPart) {
            return (ushort)lowPart | highPart << 16;
        }

        /// <summary>
        /// Turns an action on a skinned bar into scroll messages for the control. m_updating stays
        /// true throughout, so the messages sent here do not feed back through HookWndProc.
        /// MakeLong cuts value to 16 bits.
        /// </summary>
        internal void Update(bool isVertical, ScrollEventType type, int value) {
            m_updating = true;
            NativeMethods.SendMessage(m_wndSkinned,
                                      isVertical ? (int)NativeMethods.WindowsMessages.WM_VSCROLL : (int)NativeMethods.WindowsMessages.WM_HSCROLL,
                                      MakeLong((short)type, (short)value), IntPtr.Zero);
            // While the thumb is dragged, only the control is scrolled. For every other action,
            // the skinned bar is refreshed from the control's resulting scroll info. A horizontal
            // drag sends only the first message.
            if(type == ScrollEventType.ThumbTrack) {
                if(isVertical) {
                    // For a tree view, thumb tracking also sets the native scroll position and
                    // then sends a second message with ThumbPosition at that value.
                    if(m_wndSkinned is TreeView) {
                        NativeMethods.SetScrollPos(m_wndSkinned, Orientation.Vertical, value, true);
                        NativeMethods.SendMessage(m_wndSkinned, (int)NativeMethods.WindowsMessages.WM_VSCROLL,
                                                  MakeLong((short)ScrollEventType.ThumbPosition, (short)value), IntPtr.Zero);
                    } else {
                        // Parent here is the wrapper's parent. When its vertical scroll value
                        // differs from value, the control is scrolled by a pixel amount estimated
                        // from its scroll info.
                        ScrollableControl control = Parent as ScrollableControl;
                        if(control != null && control.VerticalScroll.Value != value) {
                            Rectangle clientRect = m_wndSkinned.ClientRectangle;
                            NativeMethods.SCROLLINFO infoVertical = new NativeMethods.SCROLLINFO() {
                                cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SCROLLINFO)),
                                fMask = (uint)NativeMethods.SCROLLINFO_Mask.SIF_ALL
                            };
                            NativeMethods.SCROLLINFO infoHorizontal = new NativeMethods.SCROLLINFO() {
                                cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SCROLLINFO)),
                                fMask = (uint)NativeMethods.SCROLLINFO_Mask.SIF_ALL
                            };

                            NativeMethods.GetScrollInfo(m_wndSkinned, (int)NativeMethods.ScrollBarType.SB_VERT, ref infoVertical);
                            NativeMethods.GetScrollInfo(m_wndSkinned, (int)NativeMethods.ScrollBarType.SB_HORZ, ref infoHorizontal);
                            // Content size is estimated by scaling the client size by range over
                            // page, using integer division. Example: client height 200, nMax 99
                            // and nPage 20 give 200 × (100 / 20) = 1000. With nPos 10 and value
                            // 30, dxVSCROLL = 1000 × 20 / 100 = 200 pixels. A zero page leaves the
                            // client size unscaled.
                            int clientWidth = clientRect.Right;
                            int clientHeight = clientRect.Bottom;
                            if(infoHorizontal.nPage != 0)
                                clientWidth *= (int)((infoHorizontal.nMax + 1) / (long)infoHorizontal.nPage);
                            if(infoVertical.nPage != 0)
                                clientHeight *= (int)((infoVertical.nMax + 1) / (long)infoVertical.nPage);

                            int dxHSCROLL = (clientWidth * infoHorizontal.nPos) / (infoHorizontal.nMax + 1);
                            int dxVSCROLL = (clientHeight * (value - infoVertical.nPos)) / (infoVertical.nMax + 1);

                            // The vertical pixel delta goes in lParam, and wParam carries 0.
                            NativeMethods.SendMessage(m_wndSkinned, 0x1014, 0, (IntPtr)dxVSCROLL);
                        }
                    }
                }
            } else {
                // 1 and 0 are the bar indexes, vertical and horizontal, that are passed on to
                // GetScrollInfo.
                UpdateScrollBar(isVertical ? 1 : 0, isVertical ? m_sbVert : m_sbHorz);
            }
            m_updating = false;
        }

        /// <summary>
        /// The control's own procedure runs first, so its result and default behavior are kept, and
        /// the extra work afterwards sees state the control has already updated. Nothing extra
        /// happens on WM_DESTROY or while m_updating is set.
        /// </summary>
        IntPtr HookWndProc(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam) {
            System.Diagnostics.Debug.Assert(m_originalWndProc != null);

            IntPtr result = NativeMethods.CallWindowProc(m_originalWndProc, hWnd, Msg, wParam, lParam);

            if(Msg != (uint)NativeMethods.WindowsMessages.WM_DESTROY && !m_updating) {
                #region WM_ERASEBKGND
                // An erase message is used as the cue to resync the bars. The refresh is posted
                // with BeginInvoke, so it runs after the current message has finished.
                if(Msg == (uint)NativeMethods.WindowsMessages.WM_ERASEBKGND) {
                    int dwStyle = NativeMethods.GetWindowLong(m_wndSkinned, (int)NativeMethods.WindowLongFlags.GWL_STYLE);
                    if((dwStyle & (int)NativeMethods.WindowStyles.WS_VSCROLL) != 0)
                        BeginInvoke(new MethodInvoker(() => {
                            UpdateScrollBar(1, m_sbVert);
                        }));
                    if((dwStyle & (int)NativeMethods.WindowStyles.WS_HSCROLL) != 0) {
                        BeginInvoke(new MethodInvoker(() => {
                            UpdateScrollBar(0, m_sbHorz);
                        }));
                        return result;
                    }
                }
                #endregion

                #region WM_NCCALCSIZE
                // When wParam is non-zero, lParam points to NCCALCSIZE_PARAMS. After the control's
                // procedure has run, rgrc[0] holds the control's new client rectangle, which
                // UpdateLayout uses to place the bars.
                if(Msg == (uint)(NativeMethods.WindowsMessages.WM_NCCALCSIZE) && wParam != IntPtr.Zero) {
                    NativeMethods.NCCALCSIZE_PARAMS nccsp = (NativeMethods.NCCALCSIZE_PARAMS)Marshal.PtrToStructure(lParam, typeof(NativeMethods.NCCALCSIZE_PARAMS));
                    UpdateLayout((Rectangle)nccsp.rgrc[0]);
                }
                #endregion
            }
            return result;
        }

        /// <summary>
        /// Places the skinned bars around rcSkinned, the control's client rectangle, using its
        /// current WS_VSCROLL, WS_HSCROLL and layout-direction bits, then resizes m_wndLimit.
        /// Example: left-to-right layout, 17-pixel bars, client rectangle 0,0 to 183,83, both bars
        /// shown. The vertical bar spans 183,0 to 200,83 and the horizontal bar spans 0,83 to
        /// 183,100.
        /// </summary>
        void UpdateLayout(Rectangle rcSkinned) {
            int dwStyle = NativeMethods.GetWindowLong(m_wndSkinned, (int)NativeMethods.WindowLongFlags.GWL_STYLE);
            int dwStyleEx = NativeMethods.GetWindowLong(m_wndSkinned, (int)NativeMethods.WindowLongFlags.GWL_EXSTYLE);
            bool hasVert = (dwStyle & (int)NativeMethods.WindowStyles.WS_VSCROLL) != 0;
            bool hasHorz = (dwStyle & (int)NativeMethods.WindowStyles.WS_HSCROLL) != 0;
            bool isLayoutRTL = (dwStyleEx & 0x4000) != 0;
            Rectangle rcHorz, rcVert;

            if(hasVert | hasHorz) {
                rcHorz = rcVert = default(Rectangle);
                // For right-to-left layout, the vertical bar goes to the left of the client
                // rectangle and the horizontal bar starts at its left edge.
                if(isLayoutRTL) {
                    if(hasVert)
                        rcVert = Rectangle.FromLTRB(rcSkinned.Left - s_scrollWidth, 0, rcSkinned.Left, rcSkinned.Bottom);
                    if(hasHorz)
                        rcHorz = Rectangle.FromLTRB(rcSkinned.Left, rcSkinned.Bottom, rcSkinned.Right, rcSkinned.Bottom + s_scrollWidth);
                } else {
                    if(hasVert)
                        rcVert = Rectangle.FromLTRB(rcSkinned.Right, 0, rcSkinned.Right + s_scrollWidth, rcSkinned.Bottom);
                    if(hasHorz)
                        rcHorz = Rectangle.FromLTRB(0, rcSkinned.Bottom, rcSkinned.Right, rcSkinned.Bottom + s_scrollWidth);
                }

                if(hasVert)
                    m_sbVert.SetBounds(rcVert.X, rcVert.Y, rcVert.Width, rcVert.Height);
                if(hasHorz)
                    m_sbHorz.SetBounds(rcHorz.X, rcHorz.Y, rcHorz.Width, rcHorz.Height);
            }
            // The corner square is needed only when both bars show, and its side follows the
            // layout direction.
            if(hasVert && hasHorz)
                m_cornerType = isLayoutRTL ? CornerType.BottomLeft : CornerType.BottomRight;
            else
                m_cornerType = CornerType.None;

            SuspendLayout();
            m_sbVert.Visible = hasVert;
            m_sbHorz.Visible = hasHorz;

            // The container is resized only once it has a handle. m_updating covers the moves, so
            // messages the control gets while being moved do not re-enter UpdateLayout.
            if(m_wndLimit.Handle != IntPtr.Zero) {
                m_updating = true;

                // Both rectangles start as the whole client area. Continuing the example with a
                // 200×100 client area, m_wndLimit becomes 0,0 183×83 while the control keeps its
                // full size, so the strips where its native bars sit fall outside the container.
                Rectangle rcLimit = ClientRectangle;
                Rectangle rcSkinnedInLimit = ClientRectangle;

                if(hasHorz)
                    rcLimit.Height -= s_scrollWidth;

                if(hasVert) {
                    // Right-to-left: the container moves right past the vertical bar, and the
                    // control shifts left by the same width inside it, so the control's leftmost
                    // strip lies outside the container's bounds.
                    if(isLayoutRTL) {
                        rcLimit.Offset(s_scrollWidth, 0);
                        rcLimit.Width -= s_scrollWidth;
                        rcSkinnedInLimit.Offset(-s_scrollWidth, 0);
                    } else {
                        rcLimit.Width -= s_scrollWidth;
                    }
                }
                m_wndLimit.SetBounds(rcLimit.X, rcLimit.Y, rcLimit.Width, rcLimit.Height);
                // Location is set only when it differs, which avoids a needless move.
                if((m_wndSkinned.Location != rcSkinnedInLimit.Location) && m_wndSkinned.Handle != IntPtr.Zero)
                    m_wndSkinned.Location = rcSkinnedInLimit.Location;

                m_updating = false;
            }
            ResumeLayout();
        }

        /// <summary>
        /// Reads every scroll field (range, page, position and track position) of the given bar
        /// index from the control and hands the whole structure to the skinned bar.
        /// </summary>
        void UpdateScrollBar(int barType, SkinScrollBar scrollBar) {
            NativeMethods.SCROLLINFO scrollInfo = new NativeMethods.SCROLLINFO() {
                cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SCROLLINFO)),
                fMask = (uint)NativeMethods.SCROLLINFO_Mask.SIF_ALL
            };
            NativeMethods.GetScrollInfo(m_wndSkinned, barType, ref scrollInfo);
            scrollBar.ScrollInfo = scrollInfo;
        }
    }
}
