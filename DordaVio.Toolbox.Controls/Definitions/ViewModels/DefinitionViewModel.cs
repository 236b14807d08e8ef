using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.Controls.Definitions.ViewModels
{
    /// <summary>
    /// Base of the editors' view models of one definition; lists sort and show them by
    /// <see cref="Name"/>.
    /// </summary>
    public abstract class DefinitionViewModel : ViewModelBase
    {
        protected DefinitionViewModel(Definition definition)
            : base(definition)
        {
            Definition = definition;
        }

        public Definition Definition { get; }

        public string Name
        {
            get { return Definition.Name; }
            set { Definition.Name = value; }
        }
    }
}
