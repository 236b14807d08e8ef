using System;
using System.Windows;

namespace Qualefen.Toolbox.Generic
{
    /// <summary>
    /// The WPF application: it holds the resources the views read (App.xaml) and the program's
    /// start, which runs the edition through the single-instance manager.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// A second start of the program only activates the running one.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            new SingleInstanceManager<GenericApplication>().Run(args);
        }
    }
}
