using System;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// An interface that describes what a SharedStateTreeNode Object must expose.
    /// </summary>
    public interface ISharedStateTreeNode
    {
        /// <summary>
        /// Gets the Name of the Node.
        /// </summary>
        string Name { get; }
        
        /// <summary>
        /// Gets the NodeType of the Node.
        /// </summary>
        int NodeType { get; }

        /// <summary>
        /// Gets the parent Node of a Node.
        /// </summary>
        ISharedStateTreeNode Parent { get; }
    }
}
