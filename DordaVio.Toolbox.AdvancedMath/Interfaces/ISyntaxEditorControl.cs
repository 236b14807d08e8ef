/*
 * Lets a syntax editor control underline a selected Error and remove that underline.
 */
using DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathScriptEditorViewModels;

namespace DordaVio.Toolbox.AdvancedMath.Interfaces
{
    public interface ISyntaxEditorControl
    {
        void UnderlineError(Error selectedError);

        void RemoveErrorUnderline();
    }
}
