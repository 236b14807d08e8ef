/*
 * Exposes the open current and datum outings of an OpenOutingsModel to a view. It shows whether
 * each one exists, a date description for each, which tab is selected, and a command that clears
 * the datum outing. Model events are relayed as property-change notifications, and the datum event
 * also makes the command re-check whether it is enabled. The two recent-outings view models are
 * injected by Unity after construction and are disposed together with this one.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

using DordaVio;
using DordaVio.DataAnalysis;

using Qualefen.Toolbox.Commands;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Infrastructure.Events;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Events;

using Microsoft.Practices.Unity;

namespace Qualefen.Toolbox.ViewModels
{
    public class OpenOutingsViewModel : NotificationObject, IDisposable
    {
        #region Construction

        /// <summary>
        /// RecentCurrentOutingsViewModel and RecentDatumOutingsViewModel are not set yet here,
        /// because Unity fills [Dependency] properties after the constructor runs.
        /// </summary>
        public OpenOutingsViewModel(OpenOutingsModel model, IMemoryManager memoryManager)
        {
            // Setup commands
            this.ClearDatumOuting = new DelegateCommand(this.OnClearDatumOuting, this.CanClearDatumOuting);

            // Bind to the model
            m_model = model;

            m_model.HaveCurrentOutingChanged += new EventHandler(m_model_HaveCurrentOutingChanged);
            m_model.HaveDatumOutingChanged += new EventHandler(m_model_HaveDatumOutingChanged);

            m_model.CurrentOutingPropertiesChanged += new EventHandler(m_model_CurrentOutingPropertiesChanged);
            m_model.DatumOutingPropertiesChanged += new EventHandler(m_model_DatumOutingPropertiesChanged);

            memoryManager.RegisterForDisposal(this);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unhooks the model handlers so the model's events no longer reference this object, then
        /// disposes and clears both injected child view models.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_model != null)
                {
                    m_model.HaveCurrentOutingChanged -= new EventHandler(m_model_HaveCurrentOutingChanged);
                    m_model.HaveDatumOutingChanged -= new EventHandler(m_model_HaveDatumOutingChanged);

                    m_model.CurrentOutingPropertiesChanged -= new EventHandler(m_model_CurrentOutingPropertiesChanged);
                    m_model.DatumOutingPropertiesChanged -= new EventHandler(m_model_DatumOutingPropertiesChanged);

                    m_model = null;
                }

                RecentCurrentOutingsViewModel.Dispose();
                RecentCurrentOutingsViewModel = null;

                RecentDatumOutingsViewModel.Dispose();
                RecentDatumOutingsViewModel = null;
            }
        }

        #endregion
        #region Presentation

        public bool HaveCurrentOuting
        {
            get { return m_model.HaveCurrentOuting; }
        }

        public String CurrentOutingDescription
        {
            get { return FormatOutingDescription(m_model.CurrentOuting); }
        }
      
        public bool HaveDatumOuting
        {
            get { return m_model.HaveDatumOuting; }
        }

        public String DatumOutingDescription
        {
            get { return FormatOutingDescription(m_model.DatumOuting); }
        }


        /// <summary>
        /// Sets only the matching flag to true and leaves the other as it is. A value other than
        /// Current or Datum throws UnexpectedEnumValueException.
        /// </summary>
        public void SelectTab(OpenOutingType outingType)
        {
            switch (outingType)
            {
                case OpenOutingType.Current:
                {
                    CurrentOutingsTabIsSelected = true;
                    break;
                }

                case OpenOutingType.Datum:
                {
                    DatumOutingsTabIsSelected = true;
                    break;
                }

                default:
                {
                    throw new UnexpectedEnumValueException("outingType", (int)outingType, typeof(OpenOutingType));
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only on an actual change, so repeated sets from SelectTab or a
        /// binding raise nothing.
        /// </summary>
        public bool CurrentOutingsTabIsSelected
        {
            get { return m_currentOutingsTabIsSelected; }
            set
            {
                if (m_currentOutingsTabIsSelected != value)
                {
                    m_currentOutingsTabIsSelected = value;
                    base.RaisePropertyChanged<bool>(() => this.CurrentOutingsTabIsSelected);
                }
            }
        }

        public bool DatumOutingsTabIsSelected
        {
            get { return m_datumOutingsTabIsSelected; }
            set
            {
                if (m_datumOutingsTabIsSelected != value)
                {
                    m_datumOutingsTabIsSelected = value;
                    base.RaisePropertyChanged<bool>(() => this.DatumOutingsTabIsSelected);
                }
            }
        }


        #region Dependencies

        /// <summary>
        /// Filled by Unity property injection when this view model is resolved.
        /// </summary>
        [Dependency]
        public OutingsViewModel<CurrentOutingSelectedEvent, RecentCurrentOutingsListStorage> RecentCurrentOutingsViewModel { get; set; }

        [Dependency]
        public OutingsViewModel<DatumOutingSelectedEvent, RecentDatumOutingsListStorage> RecentDatumOutingsViewModel { get; set; }

        #endregion

        #endregion
        #region Commands

        public DelegateCommand ClearDatumOuting { get; private set; }

        #endregion
        #region Event Handlers

        private void OnClearDatumOuting()
        {
            m_model.ClearDatumOuting();
        }

        /// <summary>
        /// Serves as the command's CanExecute; it is checked again only when
        /// m_model_HaveDatumOutingChanged calls RaiseCanExecuteChanged.
        /// </summary>
        private bool CanClearDatumOuting()
        {
            return m_model.HaveDatumOuting;
        }

        /// <summary>
        /// The description is raised too, since DatumOutingDescription is derived from the datum
        /// outing that just appeared or went away.
        /// </summary>
        private void m_model_HaveDatumOutingChanged(object sender, EventArgs e)
        {
            this.ClearDatumOuting.RaiseCanExecuteChanged();
            base.RaisePropertyChanged<bool>(() => this.HaveDatumOuting);
            RaiseDatumOutingDescriptionChanged();
        }

        private void m_model_HaveCurrentOutingChanged(object sender, EventArgs e)
        {
            base.RaisePropertyChanged<bool>(() => this.HaveCurrentOuting);
            RaiseCurrentOutingDescriptionChanged();
        }

        private void m_model_DatumOutingPropertiesChanged(object sender, EventArgs e)
        {
            RaiseDatumOutingDescriptionChanged();
        }

        private void m_model_CurrentOutingPropertiesChanged(object sender, EventArgs e)
        {
            RaiseCurrentOutingDescriptionChanged();
        }
        
        /// <summary>
        /// Returns an empty string unless the outing has a Properties dictionary holding a Date
        /// entry. That entry must be a boxed DateTime, or the cast throws. The "f" format gives the
        /// full date with a short time in the current culture.
        /// </summary>
        private String FormatOutingDescription(Outing outing)
        {
            string description = String.Empty;
            if (outing != null && 
                (outing.Properties != null) && 
                outing.Properties.ContainsKey(StandardOutingProperty.Date))
            {
                description = ((DateTime)outing.Properties[StandardOutingProperty.Date]).ToString("f", CultureInfo.CurrentCulture);
            }

            return description;
        }

        private void RaiseCurrentOutingDescriptionChanged()
        {
            base.RaisePropertyChanged<string>(() => this.CurrentOutingDescription);
        }

        private void RaiseDatumOutingDescriptionChanged()
        {
            base.RaisePropertyChanged<string>(() => this.DatumOutingDescription);
        }
        
        #endregion

        #region Private Members

        private OpenOutingsModel m_model;

        private bool m_currentOutingsTabIsSelected;

        private bool m_datumOutingsTabIsSelected;

        #endregion
    }
}
