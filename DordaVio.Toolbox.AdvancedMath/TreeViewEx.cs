/*
 * Extends the WinForms TreeView with HideCheckBox, which edits one node's state directly through
 * native tree-view messages. It reads the node's item record into a TVITEM with TVM_GETITEM. It
 * then clears the state bits chosen by a fixed mask and writes the record back with TVM_SETITEM.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal class TreeViewEx : System.Windows.Forms.TreeView
    {
        /// <summary>
        /// The field order and sequential layout must match the native item record, because the
        /// struct is passed by reference to SendMessage. CharSet.Auto marshals strText at the
        /// platform's character width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct TVITEM
        {
            public UInt32 nMask;
            public IntPtr hItem;
            public UInt32 nState;
            public UInt32 nStateMask;
            public string strText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;

            /// <summary>
            /// Clears every field so no leftover values reach the control; only the fields named in
            /// nMask are meant to be read.
            /// </summary>
            public void Zero()
            {
                nMask = 0;
                hItem = IntPtr.Zero;
                nState = 0;
                nStateMask = 0;
                strText = null;
                cchTextMax = 0;
                iImage = 0;
                iSelectedImage = 0;
                cChildren = 0;
                lParam = IntPtr.Zero;
            }
        }

        private const int TV_FIRST = 0x1100;
        private const int TVM_GETITEM = TV_FIRST + 62;
        private const int TVM_SETITEM = TV_FIRST + 63;
        private const int TVIF_TEXT = 0x0001;
        private const int TVIF_IMAGE = 0x0002;
        private const int TVIF_PARAM = 0x0004;
        private const int TVIF_STATE = 0x0008;
        private const int TVIF_HANDLE = 0x0010;
        private const int TVIF_SELECTEDIMAGE = 0x0020;
        private const int TVIF_CHILDREN = 0x0040;

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, UInt32 nMsg, UInt32 wParam, UInt32 lParam);
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, UInt32 nMsg, UInt32 wParam, ref TVITEM lParam);

        public void HideCheckBox(System.Windows.Forms.TreeNode node)
        {
            IntPtr hWnd, hNode;
            TVITEM tvi = new TVITEM();

            hWnd = this.Handle;
            hNode = node.Handle;

            tvi.Zero();
            // TVIF_HANDLE marks hItem as the node to address, and TVIF_STATE marks nState and
            // nStateMask as the fields in use, for both the read and the write.
            tvi.nMask = TVIF_STATE | TVIF_HANDLE;
            tvi.hItem = hNode;

            //Get
            SendMessage(hWnd, TVM_GETITEM, 0, ref tvi);

            // The write changes only the bits inside nStateMask. Setting nState to 0 clears
            // exactly those bits and leaves the node's other state bits unchanged.
            tvi.nStateMask = 0xF000;
            tvi.nState = 0;

            //Set
            SendMessage(hWnd, TVM_SETITEM, 0, ref tvi);
        }
    }
}
