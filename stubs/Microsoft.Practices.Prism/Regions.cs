// Stand-in for Prism 4's regions (Microsoft.Practices.Prism.Regions, not served). A region is a host
// control named in XAML with RegionManager.RegionName: a ContentControl shows its active view, a
// Selector (a TabControl) or another ItemsControl lists its views. Views registered for a region are
// built through the factory the bootstrapper gives (its container) as soon as both the region and
// the registration exist; RequestNavigate activates the view whose type name is the source.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
        void RequestNavigate(string regionName, string source);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private static readonly List<FrameworkElement> s_unattachedHosts = new List<FrameworkElement>();
        private static RegionManager s_current;

        private readonly Func<Type, object> m_viewFactory;
        private readonly Dictionary<string, List<Type>> m_registeredViews = new Dictionary<string, List<Type>>();
        private readonly Dictionary<string, FrameworkElement> m_hosts = new Dictionary<string, FrameworkElement>();
        private readonly Dictionary<string, List<object>> m_views = new Dictionary<string, List<object>>();

        public RegionManager(Func<Type, object> viewFactory)
        {
            if (viewFactory == null) throw new ArgumentNullException("viewFactory");
            m_viewFactory = viewFactory;
        }

        public static string GetRegionName(DependencyObject element) { return (string)element.GetValue(RegionNameProperty); }

        public static void SetRegionName(DependencyObject element, string value) { element.SetValue(RegionNameProperty, value); }

        /// <summary>Makes this the manager of the shell's regions, those declared so far and those to come.</summary>
        public static void SetRegionManager(DependencyObject shell, IRegionManager regionManager)
        {
            // The shell argument is ignored: every host named anywhere joins this one static
            // manager, and a later call replaces it. Prism instead looks for the manager set on
            // the host's ancestors.
            s_current = (RegionManager)regionManager;
            foreach (var host in s_unattachedHosts) s_current.AddRegion(GetRegionName(host), host);
            s_unattachedHosts.Clear();
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = d as FrameworkElement;
            if (host == null || e.NewValue == null) return;
            if (s_current != null) s_current.AddRegion((string)e.NewValue, host);
            else s_unattachedHosts.Add(host);
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            if (regionName == null) throw new ArgumentNullException("regionName");
            if (viewType == null) throw new ArgumentNullException("viewType");
            List<Type> types;
            if (!m_registeredViews.TryGetValue(regionName, out types)) m_registeredViews[regionName] = types = new List<Type>();
            types.Add(viewType);
            if (m_hosts.ContainsKey(regionName)) AddView(regionName, m_viewFactory(viewType));
            return this;
        }

        public void RequestNavigate(string regionName, string source)
        {
            List<object> views;
            if (!m_views.TryGetValue(regionName, out views)) return;
            // A source that matches no view already added does nothing here. Prism's navigation
            // would instead create the view from the container.
            var view = views.FirstOrDefault(v => v.GetType().Name == source || v.GetType().FullName == source);
            if (view != null) Activate(m_hosts[regionName], view);
        }

        private void AddRegion(string regionName, FrameworkElement host)
        {
            // A second host with an existing region name silently replaces the first and starts an
            // empty view list, where Prism throws on a duplicate region name.
            m_hosts[regionName] = host;
            m_views[regionName] = new List<object>();
            List<Type> types;
            if (m_registeredViews.TryGetValue(regionName, out types))
            {
                foreach (var type in types) AddView(regionName, m_viewFactory(type));
            }
        }

        private void AddView(string regionName, object view)
        {
            var views = m_views[regionName];
            views.Add(view);
            var host = m_hosts[regionName];
            var itemsControl = host as ItemsControl;
            if (itemsControl != null) itemsControl.Items.Add(view);
            if (views.Count == 1) Activate(host, view);
        }

        private static void Activate(FrameworkElement host, object view)
        {
            var contentControl = host as ContentControl;
            if (contentControl != null) contentControl.Content = view;
            var selector = host as Selector;
            if (selector != null) selector.SelectedItem = view;
        }
    }
}
