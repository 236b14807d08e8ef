using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;

namespace DordaVio.Toolbox.Controls.Utility
{
    /// <summary>
    /// Keeps a collection of view models in step with a collection of models: one view model per
    /// model, made by the given factory, in the models' order, and disposed when its model leaves.
    /// <see cref="ItemsView"/> is the view the lists show (sorted and filtered by the callers).
    /// </summary>
    public class CollectionViewModel<TModel, TViewModel> : IDisposable
        where TViewModel : class
    {
        private readonly ObservableCollection<TModel> m_models;
        private readonly Func<TModel, TViewModel> m_createViewModel;
        private readonly Func<TViewModel, TModel> m_getModel;

        public CollectionViewModel(ObservableCollection<TModel> models, Func<TModel, TViewModel> createViewModel, Func<TViewModel, TModel> getModel)
        {
            if (models == null)
            {
                throw new ArgumentNullException("models");
            }
            m_models = models;
            m_createViewModel = createViewModel;
            m_getModel = getModel;
            Items = new ObservableCollection<TViewModel>();
            // Made before the items, so a factory may already use it.
            ItemsView = CollectionViewSource.GetDefaultView(Items);
            foreach (TModel model in models)
            {
                Items.Add(m_createViewModel(model));
            }
            m_models.CollectionChanged += Models_CollectionChanged;
        }

        public ObservableCollection<TViewModel> Items { get; }

        public ICollectionView ItemsView { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_models.CollectionChanged -= Models_CollectionChanged;
                foreach (TViewModel viewModel in Items)
                {
                    (viewModel as IDisposable)?.Dispose();
                }
                Items.Clear();
            }
        }

        private void Models_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnModelsChanged(e);
        }

        /// <summary>
        /// Applies one change of the models to the view models.
        /// </summary>
        protected virtual void OnModelsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RemoveAll(Items.ToList());
                foreach (TModel model in m_models)
                {
                    Items.Add(m_createViewModel(model));
                }
                return;
            }
            if (e.OldItems != null)
            {
                RemoveAll(Items.Where(v => e.OldItems.Contains(m_getModel(v))).ToList());
            }
            if (e.NewItems != null)
            {
                int index = e.NewStartingIndex;
                foreach (TModel model in e.NewItems)
                {
                    if (index >= 0 && index <= Items.Count)
                    {
                        Items.Insert(index++, m_createViewModel(model));
                    }
                    else
                    {
                        Items.Add(m_createViewModel(model));
                    }
                }
            }
        }

        private void RemoveAll(System.Collections.Generic.IEnumerable<TViewModel> viewModels)
        {
            foreach (TViewModel viewModel in viewModels)
            {
                Items.Remove(viewModel);
                (viewModel as IDisposable)?.Dispose();
            }
        }
    }

    /// <summary>
    /// A <see cref="CollectionViewModel{TModel, TViewModel}"/> whose models change on another
    /// thread: each change is applied on the thread that made it, through that thread's dispatcher.
    /// </summary>
    public class DispatcherCollectionViewModel<TModel, TViewModel> : CollectionViewModel<TModel, TViewModel>
        where TViewModel : class
    {
        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;

        public DispatcherCollectionViewModel(ObservableCollection<TModel> models, Func<TModel, TViewModel> createViewModel, Func<TViewModel, TModel> getModel)
            : base(models, createViewModel, getModel)
        {
        }

        protected override void OnModelsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (m_dispatcher.CheckAccess())
            {
                base.OnModelsChanged(e);
            }
            else
            {
                m_dispatcher.BeginInvoke(new Action(() => base.OnModelsChanged(e)));
            }
        }
    }
}
