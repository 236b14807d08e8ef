using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// A command that can be performed on an object node.
    /// </summary>
    sealed class TbxObjectNodeCommand : IDisposable
    {
        /// <summary>
        /// The state of a command.
        /// </summary>
        [Flags]
        public enum CommandState
        {
            /// <summary>
            /// The command is enabled for execution.
            /// </summary>
            Default = 0,
            /// <summary>
            /// The command is disabled.
            /// </summary>
            Disabled = 1,
            /// <summary>
            /// The command is checked.
            /// </summary>
            Checked = 2
        }

        /// <summary>
        /// Owns the command; only borrows the node, which executes it.
        /// </summary>
        ITbxObjectNodeCommand m_nativeObjectNodeCommand = null;
        ITbxObjectNode m_nativeObjectNode = null;

        /// <summary>
        /// Owns the native command (releases it upon dispose).
        /// </summary>
        /// <param name="nativeObjectNodeCommand"></param>
        internal TbxObjectNodeCommand(ITbxObjectNodeCommand nativeObjectNodeCommand, ITbxObjectNode nativeObjectNode)
        {
            m_nativeObjectNodeCommand = nativeObjectNodeCommand;
            m_nativeObjectNode = nativeObjectNode;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            // The field is nulled after release, so a second Dispose or the finalizer does nothing
            // more.
            if (m_nativeObjectNodeCommand != null)
            {
                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(m_nativeObjectNodeCommand))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_nativeObjectNodeCommand);
                }
                m_nativeObjectNodeCommand = null;
            }
            //not owned
            m_nativeObjectNode = null;
        }

        /// <summary>
        /// Dispose ignores its flag, so the finalizer performs the same release as an explicit
        /// Dispose.
        /// </summary>
        ~TbxObjectNodeCommand()
        {
            Dispose(false);
        }

        #endregion

        #region properties

        /// <summary>
        /// The command category.
        /// </summary>
        public int Category
        {
            get
            {
                // After dispose the native command is gone and getters return defaults: 0, null or
                // Default.
                int category = 0;
                if (m_nativeObjectNodeCommand != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeObjectNodeCommand.get_Category(out category);
                    }
                }

                return category;
            }
        }

        /// <summary>
        /// A description of the command.
        /// </summary>
        public String Description
        {
            get
            {
                string description = null;
                if (m_nativeObjectNodeCommand != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeObjectNodeCommand.get_Description(out description);
                    }
                }

                return description;
            }
        }

        /// <summary>
        /// An associated icon with this command (if defined).
        /// </summary>
        public Icon Icon
        {
            get
            {
                Icon icon = null;
                if(m_nativeObjectNodeCommand != null)
                {
                    using(new PreventReentrancy())
                    {
                        IPicture picture = null;
                        IntPtr handle;
                        // Icon stays null if the native call fails, returns no picture, or the
                        // handle cannot be read.
                        if (HResults.Succeeded(m_nativeObjectNodeCommand.get_Icon(out picture)) && picture != null &&
                            HResults.Succeeded(picture.get_Handle(out handle)))
                        {
                            // The icon is a copy, so it stays valid once the picture is released.
                            icon = (Icon)Icon.FromHandle(handle).Clone();
                        }
                    }
                }

                return icon;
            }
        }

        /// <summary>
        /// The ID of the command.
        /// </summary>
        public int Id
        {
            get
            {
                int id = 0;

                if (m_nativeObjectNodeCommand != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeObjectNodeCommand.get_ID(out id);
                    }
                }

                return id;
            }
        }

        /// <summary>
        /// The name of the command.
        /// </summary>
        public String Name
        {
            get
            {
                string name = null;

                if (m_nativeObjectNodeCommand != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeObjectNodeCommand.get_Name(out name);
                    }
                }

                return name;
            }
        }

        /// <summary>
        /// The current state of the command.
        /// </summary>
        public CommandState State
        {
            get
            {
                CmdState state = CmdState.cmdstateDefault;

                if (m_nativeObjectNodeCommand != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeObjectNodeCommand.get_State(out state);
                    }
                }

                // Numeric cast: native value 0 reads as Default, 1 as Disabled, 2 as Checked.
                return (CommandState)state;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <returns>True if execution is successful, false otherwise.</returns>
        public bool Execute()
        {
            Debug.Assert(m_nativeObjectNodeCommand != null, "Cannot execute without a native command");
            Debug.Assert(m_nativeObjectNode != null, "Cannot execute without a native object node");

            bool result = false;
            // The asserts apply only in debug builds; in release a missing node simply yields
            // false.
            if (m_nativeObjectNode != null)
            {
                using (new PreventReentrancy())
                {
                    // Executed through the node using this command's Id, which reads 0 once the
                    // command is released.
                    result =
                        HResults.Succeeded(
                            m_nativeObjectNode.ExecuteCommand(Id, CmdOption.optDoDefault,IntPtr.Zero));
                }
            }
            return result;
        }

        #endregion
    }

    /// <summary>
    /// Corresponds to a node in a wizard.
    /// </summary>
    sealed class TbxObjectNode : IDisposable, ITbxObjectNodeNotifications
    {
        ITbxObjectNode m_nativeObjectNode = null;
        /// <summary>
        /// Decides whether Dispose releases the native node; it unsubscribes either way.
        /// </summary>
        readonly bool m_ownNativeObjectNode;

        List<TbxObjectNodeCommand> m_listCommands = null;
        List<TbxObjectNode> m_listSubNodes = null;

        int m_cookie = 0;

        /// <summary>
        /// Does not own the native object node.
        /// </summary>
        /// <param name="nativeADM"></param>
        internal TbxObjectNode(ITbxADM9 nativeADM)
        {
            // Explicit cast; throws InvalidCastException if the object is not an ITbxObjectNode.
            Initialize((ITbxObjectNode)nativeADM);
            m_ownNativeObjectNode = false;
        }

        /// <summary>
        /// Owns the native object node, releasing it upon dispose.
        /// </summary>
        /// <param name="nativeObjectNode"></param>
        internal TbxObjectNode(ITbxObjectNode nativeObjectNode)
        {
            Initialize(nativeObjectNode);
            m_ownNativeObjectNode = true;
        }

        void Initialize(ITbxObjectNode nativeObjectNode)
        {
            m_nativeObjectNode = nativeObjectNode;

            // Every node subscribes on construction, so each one must be disposed to unsubscribe.
            NotificationHelper.SubscribeToObject(m_nativeObjectNode, this, typeof(ITbxObjectNodeNotifications), ref m_cookie);
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            // Children are managed objects with their own finalizers, so they are touched only on
            // an explicit Dispose.
            if (disposing)
            {
                CleanCommands();
                CleanSubNodes();
            }

            if (m_nativeObjectNode != null)
            {
                NotificationHelper.UnsubscribeFromObject(m_nativeObjectNode, ref m_cookie);

                if (m_ownNativeObjectNode)
                {
                    using (new PreventReentrancy())
                    {
                        if (System.Runtime.InteropServices.Marshal.IsComObject(m_nativeObjectNode))
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_nativeObjectNode);
                    }
                }
            }

            m_nativeObjectNode = null;
        }

        ~TbxObjectNode()
        {
            Dispose(false);
        }

        void CleanCommands()
        {
            if (m_listCommands != null)
            {
                foreach (TbxObjectNodeCommand cmd in m_listCommands)
                    cmd.Dispose();
                // Nulled so the next read of Commands queries the native node again.
                m_listCommands = null;
            }
        }

        void CleanSubNodes()
        {
            if (m_listSubNodes != null)
            {
                foreach (TbxObjectNode subNode in m_listSubNodes)
                {
                    // Detached before disposing so an old sub-node can no longer raise events into
                    // this node.
                    subNode.CommandsChanged -= SubNodeChanged;
                    subNode.NodesChanged -= SubNodeChanged;

                    subNode.Dispose();
                }
                m_listSubNodes = null;
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// The description of the node.
        /// </summary>
        public String Description
        {
            get
            {
                string description = null;
                if (m_nativeObjectNode != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeObjectNode.get_Description(out description);
                    }
                }

                return description;
            }
        }

        /// <summary>
        /// An icon associated with the node (if defined).
        /// Can return null.
        /// </summary>
        public Icon Icon
        {
            get
            {
                Icon icon = null;
                if (m_nativeObjectNode != null)
                {
                    using (new PreventReentrancy())
                    {
                        IPicture picture = null;
                        IntPtr handle;
                        if (HResults.Succeeded(m_nativeObjectNode.get_Icon(out picture)) && picture != null &&
                            HResults.Succeeded(picture.get_Handle(out handle)))
                        {
                            icon = (Icon)Icon.FromHandle(handle).Clone();
                        }
                    }
                }

                return icon;
            }
        }

        /// <summary>
        /// The name of the node.
        /// </summary>
        public String Name
        {
            get
            {
                string name = null;
                if(m_nativeObjectNode != null)
                {
                    using(new PreventReentrancy())
                    {
                        m_nativeObjectNode.get_Name(out name);
                    }
                }

                return name;
            }
        }

        /// <summary>
        /// Returns sub-nodes of this node.  Some
        /// implementations may throw if this isn't
        /// supported by the node.
        /// </summary>
        public ICollection<TbxObjectNode> SubNodes
        {
            get
            {
                // Built once and cached until SubNodesChanged or Dispose clears it.
                if(m_listSubNodes == null)
                {
                    m_listSubNodes = new List<TbxObjectNode>();

                    using (new PreventReentrancy())
                    {
                        ITbxObjectNodes subnodes = null;
                        if(m_nativeObjectNode != null)
                        {
                            m_nativeObjectNode.get_SubNodes(out subnodes);
                        }
                        int cSubnodes = 0;
                        if(subnodes.get_Count(out cSubnodes) == HResults.S_OK)
                        {
                            //NOTE: remember apparently ITbxObjectNodes is 1-based not zero-based in the enumeration!
                            for (int inode = 1; inode <= cSubnodes; ++inode)
                            {
                                ITbxObjectNode subnode;
                                // Items that fail to load are skipped, so the list can be shorter
                                // than the count.
                                if (subnodes.Item(inode, out subnode) == HResults.S_OK)
                                {
                                    // Owning constructor: each sub-node releases its native node
                                    // and keeps its own subscription.
                                    TbxObjectNode tbxSubNode = new TbxObjectNode(subnode);
                                    // A command or node change in any child, at any depth,
                                    // surfaces here as NodesChanged.
                                    tbxSubNode.NodesChanged += SubNodeChanged;
                                    tbxSubNode.CommandsChanged += SubNodeChanged;

                                    m_listSubNodes.Add(tbxSubNode);
                                }
                            }
                        }
                    }
                }
                return m_listSubNodes;
            }
        }

        void SubNodeChanged(object sender, EventArgs e)
        {
            // Raised with this node as sender, not the child that changed.
            OnSubNodesChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The commands associated with the node.
        /// </summary>
        public ICollection<TbxObjectNodeCommand> Commands
        {
            get
            {
                if (m_listCommands == null)
                {
                    m_listCommands = new List<TbxObjectNodeCommand>();

                    using (new PreventReentrancy())
                    {
                        ITbxObjectNodeCommand[] commands = null;
                        if (m_nativeObjectNode != null)
                        {
                            m_nativeObjectNode.QueryCommands(out commands);
                        }

                        //add all of the commands
                        for (int i = 0, cCommands = commands.Length; i < cCommands; ++i)
                        {
                            // Commands borrow this node's native object; CleanCommands disposes
                            // them before the node is released.
                            TbxObjectNodeCommand tbxCommand = new TbxObjectNodeCommand(commands[i], m_nativeObjectNode);
                            m_listCommands.Add(tbxCommand);
                        }
                    }
                }
                return m_listCommands;
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Raised whenever the state of the node's
        /// commands changes.
        /// </summary>
        public event EventHandler CommandsChanged;

        /// <summary>
        /// Raised whenever the state of the sub node's
        /// changes.
        /// </summary>
        public event EventHandler NodesChanged;

        void OnCommandsChanged(EventArgs e)
        {
            if (CommandsChanged != null)
                CommandsChanged(this, e);
        }

        void OnSubNodesChanged(EventArgs e)
        {
            if (NodesChanged != null)
                NodesChanged(this, e);
        }

        #endregion

        #region notifications

        public uint StateChanged(ITbxObjectNode caller)
        {
            try
            {
                if (caller == m_nativeObjectNode)
                {
                    // Drop cached commands first so handlers reading Commands get a fresh native
                    // query.
                    CleanCommands();
                    OnCommandsChanged(EventArgs.Empty);
                }
            }
            finally
            {
                // Released on every path, even if a handler throws.
                if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
            }
            return HResults.S_OK;
        }

        public uint SubNodesChanged(ITbxObjectNode caller)
        {
            try
            {
                if (caller == m_nativeObjectNode)
                {
                    // Drop cached sub-nodes first so handlers reading SubNodes get a fresh list.
                    CleanSubNodes();
                    OnSubNodesChanged(EventArgs.Empty);
                }
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
            }
            return HResults.S_OK;
        }

        #endregion
    }

	/// <summary>
	/// Functionality provided by the OleMessageFilter class.
	/// This should be installed (at least temporarily) while
	/// in any modal dialog or on windows that are not meant
	/// to receive goes between.
	/// 
	/// When one of these is installed, the standard windows
	/// OleMessageFilter is installed and wrapped.
	/// </summary>
	class OleMessageFilter : IOleMessageFilter
	{
		/// <summary>
		/// Nesting count: only the first wrap installs the wrapper and only the last unwrap removes
		/// it.
		/// </summary>
		static int sm_nWrapCount;

		[System.Runtime.InteropServices.DllImport("Ole32.dll")]
		private static extern uint CoRegisterMessageFilter(
			IOleMessageFilter newFilter,
			out IOleMessageFilter oldFilter);

		//creates the OleMessageFilter wrapper
		internal static void WrapExistingFilter()
		{
			if (0 == sm_nWrapCount)
			{
				IOleMessageFilter oldMessageFilter;
				// Registering null revokes the current filter and returns it. With no filter
				// present, nothing is wrapped, but the count still rises.
				if (0 == CoRegisterMessageFilter(null, out oldMessageFilter) && null != oldMessageFilter)
				{
					IOleMessageFilter newMessageFilter =
						new OleMessageFilter(oldMessageFilter);
					CoRegisterMessageFilter(newMessageFilter, out oldMessageFilter);
				}
			}

			// Incremented even when no wrapper was installed, so every wrap needs a matching
			// unwrap.
			sm_nWrapCount++;
		}

		//removes the OleMessageFilter wrapper (if we're the last one)
		internal static void UnwrapFilter()
		{
			sm_nWrapCount--;

			IOleMessageFilter currentMessageFilter;
			if (0 == sm_nWrapCount && 0 == CoRegisterMessageFilter(null, out currentMessageFilter))
			{
				// The original is restored only if the current filter is this wrapper.
				OleMessageFilter ourMessageFilter = currentMessageFilter as OleMessageFilter;
				if (null != ourMessageFilter)
				{
					// Put the original filter back, then drop this wrapper's reference to it.
					CoRegisterMessageFilter(ourMessageFilter.m_wrapped, out currentMessageFilter);
					if (System.Runtime.InteropServices.Marshal.IsComObject(ourMessageFilter.m_wrapped))
						System.Runtime.InteropServices.Marshal.ReleaseComObject(ourMessageFilter.m_wrapped);
				}
			}
		}

		IOleMessageFilter m_wrapped;

		private OleMessageFilter(IOleMessageFilter toWrap)
		{
			m_wrapped = toWrap;
		}

		/// <summary>
		/// Incoming-call and retry decisions go to the wrapped filter unchanged; only
		/// MessagePending differs.
		/// </summary>
		uint IOleMessageFilter.HandleIncomingCall(
			uint dwCallType, IntPtr hTask,
			uint dwTickCount, IntPtr lpInterfaceInfo)
		{
			//make sure we are meant to allow the call
			return m_wrapped.HandleIncomingCall(dwCallType, hTask, dwTickCount, lpInterfaceInfo);
		}

		uint IOleMessageFilter.RetryRejectedCall(IntPtr hTask,
			uint dwTickCount, uint dwRejectType)
		{
			//make sure we are meant to allow the retry first
			return m_wrapped.RetryRejectedCall(hTask, dwTickCount, dwRejectType);
		}

		/// <summary>
		/// Keeps waiting for the reply without dispatching the pending message.
		/// </summary>
		uint IOleMessageFilter.MessagePending(IntPtr hTask, uint dwTickCount, uint dwPendingType)
		{
			//everything that we're sending is non-essential at this point.
			//This should only be installed by the context (via this class) that
			// wants to turn off goes.
			return (uint)Native.PendingMessage.PENDINGMSG_WAITNOPROCESS;
		}
	}
}
