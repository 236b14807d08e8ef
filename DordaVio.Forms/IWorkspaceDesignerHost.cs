using System;
using System.ComponentModel;

namespace DordaVio.Forms
{
    /// <summary>
    /// What a WorkspaceDesigner edits: the type of its root component, and the properties copied
    /// from a configured object onto that root when the designer opens.
    /// </summary>
    public interface IWorkspaceDesignerHost
    {
        /// <summary>
        /// The type of the root component; it is created when there is no XML to load.
        /// </summary>
        Type HostType { get; }

        /// <summary>
        /// The properties whose values are copied from ConfigureSource onto the root, by name.
        /// </summary>
        PropertyDescriptorCollection ConfigureList { get; }

        /// <summary>
        /// The object the ConfigureList values are read from.
        /// </summary>
        object ConfigureSource { get; }
    }
}
