/*
 * Attribute that carries one name string, fixed when it is constructed.
 */
using System;


namespace DordaVio.Toolbox.TelemetryConverter.Input
{
  public sealed class NameAttribute : Attribute
  {
    public NameAttribute(string name)
    {
      Name = name;
    }


    public string Name { get; }
  }
}
