using System.ComponentModel;
using System.Drawing;

namespace DordaVio
{
    /// <summary>
    /// Command object
    /// </summary>
    public interface ICommand : INotifyPropertyChanged
    {
        /// <summary>
        /// Execute the command
        /// </summary>
        bool Execute();

        /// <summary>
        /// Icon of the command
        /// </summary>
        Icon Icon { get; }

        /// <summary>
        /// The name of the command
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The description of the command
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Whether the command is checked
        /// </summary>
        bool Checked { get; }

        /// <summary>
        /// Should the command be enabled or not?
        /// </summary>
        bool Enabled { get; }
    }

    /// <summary>
    /// Group all the commands
    /// </summary>
    public interface ICommandGroup : INotifyPropertyChanged
    {
        /// <summary>
        /// Groups all the top level commands in the application
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<ICommand> Commands { get; }

        /// <summary>
        /// Groups all the sub commands with matching commands
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<ISubCommands> SubCommands { get; }
    }
}
