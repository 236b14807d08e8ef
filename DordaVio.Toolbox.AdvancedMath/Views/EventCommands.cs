/*
 * Hooks view-model commands to control events named in XAML. Reading the attached collection
 * creates it on first use and attaches each EventCommand added to it. That attach step looks up
 * the named event by reflection and subscribes a private handler that passes the event's arguments
 * to the command.
 */
using System;
using System.Reflection;
using System.Windows;

namespace DordaVio.Toolbox.AdvancedMath.Views
{
    /// <summary>
    /// Runs view-model commands from a control's events in XAML: each EventCommand in the attached
    /// EventCommands.Bindings collection hooks the event it names and executes its Command with the
    /// event's arguments.
    /// </summary>
    public static class EventCommands
    {
        /// <summary>
        /// Only a getter is exposed, so XAML adds items to the collection GetBindings returns
        /// instead of replacing it.
        /// </summary>
        private static readonly DependencyProperty BindingsProperty =
            DependencyProperty.RegisterAttached("ShadowBindings", typeof(FreezableCollection<EventCommand>), typeof(EventCommands));

        public static FreezableCollection<EventCommand> GetBindings(DependencyObject element)
        {
            var bindings = (FreezableCollection<EventCommand>)element.GetValue(BindingsProperty);
            if (bindings == null)
            {
                bindings = new FreezableCollection<EventCommand>();
                // Set before items are added, so that the items' bindings find the element's
                // DataContext.
                element.SetValue(BindingsProperty, bindings);
                ((System.Collections.Specialized.INotifyCollectionChanged)bindings).CollectionChanged += (sender, e) =>
                {
                    // Only added items are attached; NewItems is null for changes such as a reset.
                    if (e.NewItems != null)
                    {
                        foreach (EventCommand binding in e.NewItems)
                        {
                            binding.Attach(element);
                        }
                    }
                };
            }
            return bindings;
        }
    }

    public sealed class EventCommand : Freezable
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(System.Windows.Input.ICommand), typeof(EventCommand));

        /// <summary>
        /// The name of the element's event.
        /// </summary>
        public string Event { get; set; }

        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        internal void Attach(DependencyObject element)
        {
            EventInfo eventInfo = element.GetType().GetEvent(Event);
            if (eventInfo == null)
            {
                // Fails as soon as the item is added when the name is not an event of the
                // element's runtime type.
                throw new ArgumentException(string.Format("The event '{0}' was not found on type '{1}'", Event, element.GetType().Name));
            }
            // The handler is private and found by reflection; because its parameters are object
            // and EventArgs, the delegate can be made for any event whose argument type derives
            // from EventArgs.
            MethodInfo handler = GetType().GetMethod("Execute", BindingFlags.Instance | BindingFlags.NonPublic);
            eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
        }

        private void Execute(object sender, EventArgs e)
        {
            // The event arguments are the parameter of both CanExecute and Execute, so a command
            // can read, for example, the mouse position of a click.
            if (Command != null && Command.CanExecute(e))
            {
                Command.Execute(e);
            }
        }

        /// <summary>
        /// Freezable needs this to clone or freeze the item.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new EventCommand();
        }
    }
}
