namespace DordaVio.Utils
{
    /// <summary>
    /// A lookup table an equation uses: its name and number of inputs. Two infos are equal when both match.
    /// </summary>
    public class LookupTableInfo
    {
        public string Name { get; set; }

        public int Dimensions { get; set; }

        public override bool Equals(object obj)
        {
            return obj is LookupTableInfo other && other.Name == Name && other.Dimensions == Dimensions;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ Dimensions;
        }
    }
}
