using System.Windows;
using System.Windows.Controls;

namespace Qualefen.Toolbox.Infrastructure.Controls
{
    /// <summary>
    /// A view with a title, which the tab or page hosting it shows.
    /// </summary>
    public class UserControlWithTitle : UserControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(UserControlWithTitle), new PropertyMetadata(null));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
