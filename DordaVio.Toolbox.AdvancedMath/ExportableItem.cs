/*
 * A name offered for export, paired with the user's selection flag.
 */
namespace DordaVio.Toolbox.AdvancedMath
{
    public class ExportableItem
    {
        public string Name { get; set; }

        public bool IsSelected { get; set; }
    }
}
