using System.ComponentModel;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// Interface to require for all commands that can be invoked via the DataSelection Inspector..
    /// </summary>
    public interface IDataSelectionCommand : ICommand, INotifyPropertyChanged
    {
        /// <summary>
        /// Calls the Command's execution using a particular data selection as the source.
        /// </summary>
        /// <param name="dataSelection">The data selection.</param>
        bool Execute(DataSelection dataSelection);
    }
}
