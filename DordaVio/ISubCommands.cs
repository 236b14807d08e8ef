using System;

namespace DordaVio
{
    /// <summary>
    /// Optional sub grouping for ICommand.
    /// </summary>
    public interface ISubCommands : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Name of the sub command group
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Group of commands that go together
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<ICommandGroup> Groups { get; }
    }
}
