/*
 * Links a library viewer view to a LibraryViewerHelper, with each button command calling one
 * helper method. OK asks the helper to apply its work and then raises CloseRequested so the view
 * can close itself. Dispose releases the helper and clears the property, so a second call does
 * nothing.
 */
using Qualefen.UI;
using System;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels
{
    public class LibraryViewerViewModel : INotifyPropertyChanged
    {
        public LibraryViewerViewModel()
        {
            LibraryViewerHelper = new LibraryViewerHelper();
            // The method groups bind to the helper created on the line above. Assigning a
            // different LibraryViewerHelper later leaves these commands calling the first one.
            AddLibraryCommand = new SimpleCommand(LibraryViewerHelper.AddLibrary);
            RemoveLibraryCommand = new SimpleCommand(LibraryViewerHelper.RemoveLibrary);
            AddDependencyCommand = new SimpleCommand(LibraryViewerHelper.AddDependency);
            RemoveDependencyCommand = new SimpleCommand(LibraryViewerHelper.RemoveDependency);
            OKCommand = new SimpleCommand(OK);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && LibraryViewerHelper != null)
            {
                LibraryViewerHelper.Dispose();
                LibraryViewerHelper = null;
                GC.SuppressFinalize(this);
            }
        }

        public LibraryViewerHelper LibraryViewerHelper
        {
            get;
            set;
        }

        public SimpleCommand AddLibraryCommand
        {
            get;
        }

        public SimpleCommand RemoveLibraryCommand
        {
            get;
        }

        public SimpleCommand AddDependencyCommand
        {
            get;
        }

        public SimpleCommand RemoveDependencyCommand
        {
            get;
        }  

        public SimpleCommand OKCommand
        {
            get;
        }

        internal void OK()
        {
            // The helper's OK runs to completion before the close request goes out. If it throws,
            // CloseRequested is not raised.
            LibraryViewerHelper.OK();

            CloseRequested?.Invoke(this, new EventArgs());
        }

        public event EventHandler CloseRequested;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }   
}
