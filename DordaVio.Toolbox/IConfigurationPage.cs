using DordaVio.Toolbox.Displays;
namespace DordaVio.Toolbox
{
    /// <summary>
    /// An interface that describes a toolbox display configurator page.
    /// </summary>
    public interface IConfigurationPage
    {
        /// <summary>
        /// Gets or sets the control.
        /// </summary>
        /// <value>The control.</value>
        IDisplay Control { get; set; }

        /// <summary>
        /// Performs a cut action on the page.
        /// </summary>
        void Cut();

        /// <summary>
        /// Performs a copy action on the page.
        /// </summary>
        void Copy();

        /// <summary>
        /// Performs a paste action on the page.
        /// </summary>
        void Paste();

        /// <summary>
        /// Gets a value indicating whether the Cut action is enabled.
        /// </summary>
        /// <value><c>true</c> if cut enabled; otherwise, <c>false</c>.</value>
        bool CutEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the Copy action is enabled.
        /// </summary>
        /// <value><c>true</c> if copy enabled; otherwise, <c>false</c>.</value>
        bool CopyEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the Paste action is enabled.
        /// </summary>
        /// <value><c>true</c> if paste enabled; otherwise, <c>false</c>.</value>
        bool PasteEnabled { get; }

        /// <summary>
        /// Gets or sets a value indicating whether [smart focus] is active.
        /// </summary>
        /// <value><c>true</c> if [smart focus]; otherwise, <c>false</c>.</value>
        bool SmartFocus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic expand groups] is active.
        /// </summary>
        /// <value><c>true</c> if [automatic expand groups]; otherwise, <c>false</c>.</value>
        bool AutoExpandGroups { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
        bool IsVisible { get; set; }
    }
}
