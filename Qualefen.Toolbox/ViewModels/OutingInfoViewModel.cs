/*
 * Represents one entry of an outings list: its name, date, file location, last-opened time and
 * favourite flag, plus a shared separator instance for dividing lists. OutingDisplayName is
 * derived from the date and name, so both of their setters also announce it. Favourite,
 * last-opened and selection changes are raised both as PropertyChanged and as plain events for
 * owners that listen directly. IsSelected works as a trigger: reading it always gives false, and
 * setting it to true raises Selected.
 */
using System;
using System.Windows.Input;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

namespace Qualefen.Toolbox.ViewModels
{
    [System.Diagnostics.DebuggerDisplay("{OutingName}")]
    public class OutingInfoViewModel : NotificationObject
    {
        /// <summary>
        /// Both strings start empty rather than null, so OutingDisplayName is empty for a new item.
        /// </summary>
        public OutingInfoViewModel()
        {
            ToggleFavoriteCommand = new DelegateCommand(this.ExecuteToggleFavorite);
            OutingName = String.Empty;
            OutingDate = String.Empty;
        }

        #region Presentation

        /// <summary>
        /// One instance shared by every list; IsSeparator can only be set here because its setter
        /// is private.
        /// </summary>
        private static OutingInfoViewModel s_separator = new OutingInfoViewModel() { IsSeparator = true };

        public bool IsSeparator
        {
            get;
            private set;
        }

        public static OutingInfoViewModel Separator
        {
            get { return s_separator; }
        }

        public String OutingName
        {
            get
            {
                return m_outingName;
            }

            set
            {
                if (m_outingName != value)
                {
                    m_outingName = value;

                    base.RaisePropertyChanged<String>(() => this.OutingName);
                    base.RaisePropertyChanged<String>(() => this.OutingDisplayName);
                }
            }
        }

        public String OutingDate
        {
            get
            {
                return m_outingDate;
            }

            set
            {
                if (m_outingDate != value)
                {
                    m_outingDate = value;

                    base.RaisePropertyChanged<String>(() => this.OutingDate);
                    base.RaisePropertyChanged<String>(() => this.OutingDisplayName);
                }
            }
        }

        /// <summary>
        /// Prefers the date: OutingDate "" with OutingName "Run 3" gives "Run 3", while any
        /// non-empty date is shown instead of the name.
        /// </summary>
        public String OutingDisplayName
        {
            get 
            {
                if (!String.IsNullOrEmpty(OutingDate))
                {
                    return OutingDate;
                }
                else
                {
                    return OutingName;
                }
            }

        }

        /// <summary>
        /// Raises PropertyChanged and then FileLastOpenedDateChanged, and only when the value
        /// really changes.
        /// </summary>
        public DateTime FileLastOpenedDate
        {
            get
            {
                return m_fileLastOpenedDate;
            }

            set
            {
                if (m_fileLastOpenedDate != value)
                {
                    m_fileLastOpenedDate = value;

                    base.RaisePropertyChanged<DateTime>(() => this.FileLastOpenedDate);

                    RaiseFileLastOpenedDateChanged();
                }
            }
        }

        public event EventHandler FileLastOpenedDateChanged;

        public String FileLocation { get; set; }

        public bool IsFavorite
        {
            get
            {
                return m_isFavorite;
            }

            set
            {
                if (m_isFavorite != value)
                {
                    m_isFavorite = value;

                    base.RaisePropertyChanged<bool>(() => this.IsFavorite);

                    RaiseIsFavoriteChanged();
                }
            }
        }

        /// <summary>
        /// Always reads false. Setting true announces a change, so a bound view reads false again,
        /// and then raises Selected; each true set raises Selected again. Setting false does
        /// nothing.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return false;
            }

            set
            {
                if (value)
                {
                    base.RaisePropertyChanged<bool>(() => this.IsSelected);
                    RaiseSelectedEvent();
                }
            }
        }

        public event EventHandler IsFavoriteChanged;

        public event EventHandler Selected;

        public ICommand ToggleFavoriteCommand { get; private set; }

        #endregion

        #region Event Raisers

        protected void RaiseIsFavoriteChanged()
        {
            if (IsFavoriteChanged != null)
            {
                IsFavoriteChanged(this, EventArgs.Empty);
            }
        }

        protected void RaiseSelectedEvent()
        {
            if (Selected != null)
            {
                Selected(this, EventArgs.Empty);
            }
        }

        protected void RaiseFileLastOpenedDateChanged()
        {
            if (FileLastOpenedDateChanged != null)
            {
                FileLastOpenedDateChanged(this, EventArgs.Empty);
            }
        }
        
        #endregion

        #region Command Handlers

        /// <summary>
        /// Goes through the IsFavorite setter, so both PropertyChanged and IsFavoriteChanged are
        /// raised.
        /// </summary>
        private void ExecuteToggleFavorite()
        {
            IsFavorite = !IsFavorite;
        }

        #endregion

        #region Private Members

        private bool m_isFavorite;

        private string m_outingName;

        private string m_outingDate;

        private DateTime m_fileLastOpenedDate;

        #endregion
    }
}
