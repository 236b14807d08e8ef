/*
 * Registers this module's services and pages when Prism initializes it: Initialize runs instance,
 * type and view registration in that order. The video page view model becomes a single shared
 * instance in the Unity container. Four detail pages, plus a share page when the live flag is on,
 * are attached to the "OutingDetailsRegion" region.
 */
using System;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Qualefen.Toolbox.CarAnalysis.Views;

namespace Qualefen.Toolbox.CarAnalysis
{
    public sealed class CarAnalysisModule : IModule
    {
        readonly IUnityContainer m_container;

        readonly IRegionManager m_regionManager;

        // constructor
        public CarAnalysisModule(IUnityContainer container, IRegionManager regionManager)
        {
            // Only the container is checked; a null region manager is accepted here and fails only
            // later, when RegisterViews uses it.
            if (container == null)
                throw new ArgumentNullException("container");

            m_container = container;
            m_regionManager = regionManager;
        }

        #region IModule Members

        public void Initialize()
        {
            // register things
            this.RegisterInstances();
            this.RegisterTypes();
            this.RegisterViews();
        }

        #endregion

        #region Registration

        void RegisterInstances()
        {
        }

        void RegisterTypes()
        {
            // contexts
            m_container.RegisterType<ViewModels.VideoPageViewModel>(new ContainerControlledLifetimeManager());
        }

        void RegisterViews()
        {
            // main contexts for the frame tab control
            m_regionManager.RegisterViewWithRegion("OutingDetailsRegion", typeof(OverviewPage));
            m_regionManager.RegisterViewWithRegion("OutingDetailsRegion", typeof(VideoPage));
            m_regionManager.RegisterViewWithRegion("OutingDetailsRegion", typeof(StatsPage));
            m_regionManager.RegisterViewWithRegion("OutingDetailsRegion", typeof(CornersPage));
            
            // add extra detail pages if enabled
            if (CoreModule.IsQualefenLiveEnabled)
                m_regionManager.RegisterViewWithRegion("OutingDetailsRegion", typeof(SharePage));
        }

        #endregion
    }
}
