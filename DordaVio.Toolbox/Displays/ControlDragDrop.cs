using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays {
  /// <summary>Provides drag/drop operations and formats.</summary>
  public static class ControlDragDrop {
    /// <summary>Drag/drop format for channels.</summary>
    public const string Channels = @"Tbx_DragChannels";

    /// <summary>Drag/drop format for dashes.</summary>
    public const string Dashes = @"Tbx_DragDashes";

    /// <summary>Drag/drop format for event markers.</summary>
    public const string Events = @"Tbx_DragEvents";

    /// <summary>Drag/drop format for media channels.</summary>
    public const string MediaChannels = @"Tbx_DragMediaChannels";

    /// <summary>Drag/drop format for metrics.</summary>
    public const string Metrics = @"Tbx_DragMetrics";

    /// <summary>Drag/drop format for URLs.</summary>
    public const string URLs = @"Tbx_DragURLs";

    /// <summary>Creates a drag/drop data object.</summary>
    public static IDataObject CreateDataObject(string format, IEnumerable<string> names) {
      // The stream holds each name as UTF-16 text followed by one zero char, and a second zero
      // char ends the list. For the names "A" and "BC" that gives the chars A, 0, B, C, 0, 0,
      // which is 12 bytes.
      DataObject dataObject;

      MemoryStream stream = new MemoryStream();
      // The writer is told to leave the stream open, because the DataObject keeps and reads the
      // stream after the writer is disposed.
      using(BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode, true)) {
        foreach(string name in names) {
          writer.Write(Encoding.Unicode.GetBytes(name));
          writer.Write('\0');
        }
        writer.Write('\0');

        // The stream is rewound so a reader starts at the first name and not at the end of the
        // data.
        stream.Position = 0;

        dataObject = new DataObject(format, stream);
      }

      return dataObject;
    }

    /// <summary>Gets names from a drag/drop stream.</summary>
    public static IEnumerable<string> GetNames(Stream stream) {
      List<string> names = new List<string>();

      // A null stream gives an empty list, not an exception.
      if(stream != null) {
        using(BinaryReader reader = new BinaryReader(stream, Encoding.Unicode, true)) {
          // The loop stops when fewer than two bytes are left, so the trailing zero char is never
          // read as the start of another name.
          while(stream.Position < (stream.Length-1)) {
            StringBuilder name = new StringBuilder();
            char c = reader.ReadChar();
            // A stream that is not zero-terminated makes ReadChar throw at its end.
            while(c!=0) {
              name.Append(c);
              c = reader.ReadChar();
            }

            string s = name.ToString();
            // Empty entries, such as the closing double zero, are dropped, so an empty name list
            // round-trips to an empty result.
            if(!string.IsNullOrEmpty(s))
              names.Add(s);
          }
        }
      }

      return names;
    }
  }
}
