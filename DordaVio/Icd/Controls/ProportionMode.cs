/*
 * Picks Linear or Custom proportioning; the enum carries no behavior itself.
 */
namespace DordaVio.Icd.Controls
{
    public enum ProportionMode
    {
        Linear,
        Custom
    }
}
