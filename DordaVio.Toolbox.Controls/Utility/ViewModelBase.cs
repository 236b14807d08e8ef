using System.ComponentModel;

namespace DordaVio.Toolbox.Controls.Utility
{
    /// <summary>
    /// Base of the view models that stand for one model object: the model's property changes and
    /// errors are passed on as the view model's own, so a view bound to either sees them.
    /// </summary>
    public abstract class ViewModelBase : DisposableNotifyPropertyChangedBase
    {
        private INotifyPropertyChanged m_notifyingModel;
        private INotifyDataErrorInfo m_errorsModel;

        protected ViewModelBase(object model)
        {
            Model = model;
            m_notifyingModel = model as INotifyPropertyChanged;
            if (m_notifyingModel != null)
            {
                m_notifyingModel.PropertyChanged += Model_PropertyChanged;
            }
            m_errorsModel = model as INotifyDataErrorInfo;
            if (m_errorsModel != null)
            {
                m_errorsModel.ErrorsChanged += Model_ErrorsChanged;
            }
        }

        /// <summary>
        /// The object this view model stands for.
        /// </summary>
        public object Model { get; }

        public override bool HasErrors
        {
            get { return base.HasErrors || (m_errorsModel != null && m_errorsModel.HasErrors); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_notifyingModel != null)
                {
                    m_notifyingModel.PropertyChanged -= Model_PropertyChanged;
                    m_notifyingModel = null;
                }
                if (m_errorsModel != null)
                {
                    m_errorsModel.ErrorsChanged -= Model_ErrorsChanged;
                    m_errorsModel = null;
                }
            }
            base.Dispose(disposing);
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e);
        }

        private void Model_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            OnErrorsChanged(e.PropertyName);
        }
    }
}
