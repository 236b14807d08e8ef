/*
 * Adds nothing to PropertyChangedEventArgs; its type alone lets handlers tell these changes from
 * ordinary ones.
 */
using System.ComponentModel;

namespace DordaVio.Toolbox.Controls.Controls
{
   public class NonPersistedPropertyChangedEventArgs : PropertyChangedEventArgs
   {
      public NonPersistedPropertyChangedEventArgs(string propertyName) : base(propertyName)
      {
      }
   }
}
