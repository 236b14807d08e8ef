/*
 * Pairs a property name with a boolean value; holds no logic.
 */
namespace DordaVio.Toolbox.AdvancedMath
{
    public class UpdatedAttributeInfo
    {
        // Properties.
        public string PropertyName { get; set; }
        public bool Value { get; set; }
    }
}
