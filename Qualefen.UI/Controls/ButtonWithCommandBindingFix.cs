using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Qualefen.UI.Controls
{
    /// <summary>
    ///     A button with a fixed Binding for the <see cref="ButtonBase.Command" />.
    /// </summary>
    public class ButtonWithCommandBindingFix : Button
    {
        /// <summary>
        /// Re-applies Command whenever CommandParameter changes, so the button re-evaluates whether
        /// the command can run with the new parameter.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only fix binding when command is set,
            // and the CommandParameter is bound.
            // Both conditions are needed to trigger the bug.
            if (Command != null && e.Property == CommandParameterProperty)
            {
                var binding = BindingOperations.GetBinding(this, CommandProperty);
                if (binding != null)
                {
                    // A bound Command is cleared and then rebound, so the binding survives the
                    // reset.
                    Command = null;
                    SetBinding(CommandProperty, binding);
                }
                else
                {
                    // An unbound Command is cleared and then set back to the same instance.
                    var command = Command;
                    Command = null;
                    Command = command;
                }
            }
        }
    }
}
