/*
 * Prism module that registers the calibration screens and dialogs of this assembly for region
 * navigation, each view paired with its view model. A navigation request can then name a view by
 * its type name, and Prism builds that view and sets the matching view model as its data context.
 */
using ElneRa.Calibration.ViewModels;
using ElneRa.Calibration.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace ElneRa.Calibration
{
    public class CalibrationModule : IModule
    {
        /// <summary>
        /// Nothing runs after initialization; all of the module's work is the registration in
        /// RegisterTypes.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        /// <summary>
        /// Prism calls this before OnInitialized; a view left out of this list is not made
        /// navigable by this module.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<CalibrationView, CalibrationViewModel>();
            containerRegistry.RegisterForNavigation<SensorInfoView, SensorInfoViewModel>();
            containerRegistry.RegisterForNavigation<SensorListView, SensorListViewModel>();
            containerRegistry.RegisterForNavigation<RemoveSensorDialog, RemoveSensorDialogViewModel>();
            containerRegistry.RegisterForNavigation<RodListView, RodListViewModel>();
            containerRegistry.RegisterForNavigation<NewRodView, NewRodViewModel>();
            containerRegistry.RegisterForNavigation<NewSensorView, NewSensorViewModel>();
            containerRegistry.RegisterForNavigation<RemoveRodDialog, RemoveRodDialogViewModel>();
            containerRegistry.RegisterForNavigation<CalibrationCaptureView, CalibrationCaptureViewModel>();
            containerRegistry.RegisterForNavigation<ScanTagModal, ScanTagModalViewModel>();
            containerRegistry.RegisterForNavigation<PreMeasurementGuideView, PreMeasurementGuideViewModel>();
            containerRegistry.RegisterForNavigation<PostCalibrationView, PostCalibrationViewModel>();
            containerRegistry.RegisterForNavigation<ProcessingCalibrationView, ProcessingCalibrationViewModel>();
        }
    }
}
