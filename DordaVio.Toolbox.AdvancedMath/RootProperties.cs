/*
 * Holds a name fixed at construction and exposes it through a read-only Name property.
 */
namespace DordaVio.Toolbox.AdvancedMath
{
    public class RootProperties
    {
        private readonly string m_name;

        public RootProperties(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }
    }
}
