/*
 * A Prism module that registers SyncView with SyncViewModel for navigation; OnInitialized does no
 * work.
 */
using System.Windows;
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Core.Services;
using ElneRa.Sync.Views;
using Prism.Ioc;
using Prism.Modularity;
using ElneRa.Sync.ViewModels;

namespace ElneRa.Sync
{
    public class SyncModule : IModule
    {

        public void OnInitialized(IContainerProvider containerProvider)
        {

        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<SyncView, SyncViewModel>();
        }
    }
}
