/*
 * Registers every view of the measuring area with Prism's container so each can be reached by
 * navigation, pairing each view with its view model. OnInitialized does nothing, so all setup for
 * this module happens in RegisterTypes, which Prism calls when it loads the module.
 */
using ElneRa.Core;
using ElneRa.Core.Events;
using ElneRa.Measuring.ViewModels;
using ElneRa.Measuring.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace ElneRa.Measuring
{
    public class MeasuringModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each view is registered under its type name, which is why callers such as
            // BoltDetailsViewModel navigate with nameof(MeasuringView) and nameof(CaptureView).
            containerRegistry.RegisterForNavigation<MeasuringView, MeasuringViewModel>();
            containerRegistry.RegisterForNavigation<ScanTagView, ScanTagViewModel>();
            containerRegistry.RegisterForNavigation<BoltDetailsView, BoltDetailsViewModel>();
            containerRegistry.RegisterForNavigation<CaptureView, CaptureViewModel>();
            containerRegistry.RegisterForNavigation<CaptureAndCommentDialog, CaptureAndCommentDialogViewModel>();
            containerRegistry.RegisterForNavigation<CaptureIsZeroDialog, CaptureIsZeroDialogViewModel>();
            containerRegistry.RegisterForNavigation<PauseProjectDialog, PauseProjectDialogViewModel>();
            containerRegistry.RegisterForNavigation<SaveProjectDialog, SaveProjectDialogViewModel>();
            containerRegistry.RegisterForNavigation<DeleteBoltDialog, DeleteBoltDialogViewModel>();
            containerRegistry.RegisterForNavigation<PostMeasurementDialog, PostMeasurementDialogViewModel>();
        }


    }
}
