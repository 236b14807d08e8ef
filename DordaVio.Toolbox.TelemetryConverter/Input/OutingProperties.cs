/*
 * Mutable bag of descriptive settings for one outing: identity, location, session and outing
 * numbers, comments and byte order. Only OutingNumber has logic; it raises an event when it
 * changes. The parameterless constructor and public setters let the XML serializer fill every
 * property.
 */
using System;


namespace DordaVio.Toolbox.TelemetryConverter.Input
{
  public class OutingProperties : IOutingProperties
  {
    public string ID { get; set; }
    public string Name { get; set; }
    public string Location { get; set; }
    public int SessionNumber { get; set; }


    public int OutingNumber
    {
      get { return m_outingNumber; }
      set
      {
        // Assigning the same value again raises nothing; OutingNumberChanged fires only on a real
        // change, after the field has been updated.
        if (value != m_outingNumber)
        {
          m_outingNumber = value;
          OutingNumberChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    public event EventHandler OutingNumberChanged;
    int m_outingNumber;

    public bool         StaticTest     { get; set; }
    public string       SystemDetails  { get; set; }
    public string       ShortComment   { get; set; }
    public string       LongComment    { get; set; }
    public string       UserComment    { get; set; }
    /// <summary>
    /// Defaults to the moment of construction, so deserialized data overwrites it.
    /// </summary>
    public DateTime     CreationTimeUtc { get; set; } = DateTime.UtcNow;


    public bool IsLittleEndian { get; set; } = true; // little endian by default

    // required for xml serialiser
    public OutingProperties()
    {
    }

  }
}
