using System.ComponentModel;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Tools
{
    /// <summary>
    /// An interface that describes a tool.
    /// </summary>
    public interface ITool : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the ADM.
        /// </summary>
        /// <value>The ADM.</value>
        ADM ADM { get; set; }

        /// <summary>
        /// Command groups offered by the tool for general use; the collection is read-only to
        /// callers.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<ICommandGroup> Commands { get; }
        /// <summary>
        /// Commands that operate on the current selected data selections.
        /// </summary>
        /// <value>The data selection commands.</value>
        System.Collections.ObjectModel.ReadOnlyCollection<ICommandGroup> DataSelectionCommands { get; }
    }
}
