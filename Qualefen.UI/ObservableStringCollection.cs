using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Qualefen.UI
{
    /// <summary>
    /// An observable list of strings that XAML can create as a resource.
    /// </summary>
    public class ObservableStringCollection : ObservableCollection<string>
    {
        public ObservableStringCollection()
        {
        }

        public ObservableStringCollection(IEnumerable<string> collection)
            : base(collection)
        {
        }
    }
}
