/*
 * Holds one settable name string; the attribute routes type conversion, such as from XAML, through
 * DataItemNameTypeConverter.
 */
using System.ComponentModel;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox
{
  [TypeConverter(typeof(DataItemNameTypeConverter))]
  public class DataItemName
  {
    public DataItemName()
    {
    }

    public DataItemName(string name)
    {
      Name = name;
    }

    public string Name { get; set; }
  }
}
