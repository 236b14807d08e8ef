/*
 * Marks a control that holds a settable, replaceable flash state provider.
 */
namespace DordaVio.Icd.Controls
{
    public interface IFlashingControl
    {
        IFlashProvider FlashProvider { get; set; }
    }
}
