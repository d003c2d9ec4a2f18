/*
 * Sets up the Prism application on the DryIoc container. The constructor hooks a handler for
 * unhandled UI-thread exceptions, registers extra code pages and tries to start remote syslog.
 * Prism then calls the overrides to fill the container, list the feature modules, add a region
 * behavior and resolve the main window. Failures in registration or shell creation are logged and
 * rethrown, so startup stops. An unhandled exception later on is logged and shown in an error
 * view, and the process keeps running.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using AutoMapper;
using ElneRa.Automapper;
using ElneRa.Core;
using ElneRa.Core.Cloud;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;
using ElneRa.Core.Repositories;
using ElneRa.Core.Services;
using ElneRa.Core.Services.Audit;
using ElneRa.Home;
using ElneRa.Measuring;
using ElneRa.Papertrail;
using ElneRa.Projects;
using ElneRa.Settings;
using ElneRa.Sync;
using ElneRa.Views;
using CommonServiceLocator;
using Microsoft.Extensions.Logging;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;
using SimpleSyslog;

namespace ElneRa
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        public App()
        {
            // Hooking this first sends exceptions thrown later on the UI thread to
            // OnDispatcherUnhandledException instead of letting them end the application.
            Dispatcher.UnhandledException += OnDispatcherUnhandledException;
            // DotNetZip reads and writes entry names in IBM437, which .NET only has through this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // logs5.papertrailapp.com:39645
            try
            {
                // If setting up the syslog target throws, the exception is swallowed and the
                // application starts without remote syslog.
                Syslog.Initialize("logs5.papertrailapp.com", 39645, 7, "ElneRa", true);
            }
            catch (Exception)
            {
                // do nothing, we just can't enable remote logging
            }
        }
        
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Log(e.Exception);
            // The service locator is used because this handler has no constructor injection;
            // IApplicationCommands is a container singleton, so this is the same command object
            // the views use to navigate.
            var applicationCommands = ServiceLocator.Current.GetInstance<IApplicationCommands>();
            applicationCommands.NavigateWithPayloadCommand.Execute(new Tuple<string, INavigationPayload>("ErrorView", new ErrorMessage(e.Exception.Message)));
            // Marking the exception handled keeps the application alive after the ErrorView has
            // been requested with the exception message as its payload.
            e.Handled = true;
        }

        /// <summary>
        /// Resolving through the container lets it inject MainWindow's constructor services; a
        /// failure is logged and rethrown, so startup stops.
        /// </summary>
        protected override Window CreateShell()
        {
            try
            {
                return Container.Resolve<MainWindow>();
            }
            catch (Exception e)
            {
                Logger.Log("When CreateShell we got", e);
                throw;
            }
        }

        /// <summary>
        /// Each service is registered as a singleton, so every resolve from this container returns
        /// one shared instance; a registration error is logged and rethrown.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            try
            {
                containerRegistry.RegisterSingleton<IApplicationCommands, ApplicationCommands>();
                containerRegistry.RegisterSingleton<IProjectsRepository, ProjectsRepository>();
                containerRegistry.RegisterSingleton<IPremeasureRepository, PremeasureRepository>();
                containerRegistry.RegisterSingleton<IProjectsService, ProjectsService>();
                containerRegistry.RegisterSingleton<ISettingsService, SettingsService>();
                containerRegistry.RegisterSingleton<IScanTagService, ScanTagService>();
                containerRegistry.RegisterSingleton<IMax2Serial, Max2Serial>();
                containerRegistry.RegisterSingleton<IReportingService, ReportingService>();
                containerRegistry.RegisterSingleton<IStartUpService, StartUpService>();
                containerRegistry.RegisterSingleton<ILegacyImportService, LegacyImportService>();
                containerRegistry.RegisterSingleton<IAuthService, AuthService>();
                containerRegistry.RegisterSingleton<IApiService, ApiService>();
                containerRegistry.RegisterSingleton<IBoltAlertService, BoltAlertService>();
                containerRegistry.RegisterSingleton<Core.Services.IAuditInfoService, AuditInfoService>();
                containerRegistry.RegisterSingleton<IActiveSensorService, ActiveSensorService>();
                containerRegistry.RegisterSingleton<ICalibrationService, CalibrationService>();
                containerRegistry.RegisterSingleton<ISensorRepository, SensorRepository>();
                containerRegistry.RegisterSingleton<IRodRepository, RodRepository>();
                containerRegistry.RegisterSingleton<IRecycleService, RecycleService>();
                containerRegistry.RegisterSingleton<ICameraService, CameraService>();
                containerRegistry.RegisterSingleton<ISyncHelper, SyncHelper>();

                // Services that take an ILogger<T> get one that writes to Papertrail.
                var loggerFactory = LoggerFactory.Create(_ => { });
                loggerFactory.AddLoggerPapertrail(new PapertrailSetting { Host = "logs5.papertrailapp.com", Port = 39645 });
                // The factory instance is what the open generic Logger<T> below takes in its
                // constructor, so ILogger<T> can be resolved for any T.
                containerRegistry.RegisterInstance(loggerFactory);
                containerRegistry.Register(typeof(ILogger<>), typeof(Logger<>));
            }
            catch (Exception e)
            {
                Logger.Log("When registering singletons we got", e);
                throw;
            }
            
            
            try
            {
                // The mapper is built once from the shared configuration and registered as an
                // instance, so every consumer of IMapper gets the same object; configuration
                // errors surface here and are rethrown.
                var config = Mapping.GetMapperConfiguration();
                containerRegistry.RegisterInstance(config.CreateMapper());
            }
            catch (Exception e)
            {
                Logger.Log("When registering automapper we got", e);
                throw;
            }
            
        }
        

        /// <summary>
        /// Prism loads and initializes these five modules during startup.
        /// </summary>
        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            moduleCatalog.AddModule<SyncModule>();
            moduleCatalog.AddModule<SettingsModule>();
            moduleCatalog.AddModule<ProjectsModule>();
            moduleCatalog.AddModule<MeasuringModule>();
            moduleCatalog.AddModule<HomeModule>();
        }

        protected override void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
        {
            // The base call keeps Prism's default region behaviors. AddIfMissing then adds the
            // dependent-view behavior only when its key is not already registered.
            base.ConfigureDefaultRegionBehaviors(regionBehaviors);

            regionBehaviors.AddIfMissing("DependentViewRegionBehavior", typeof(Regions.DependentViewRegionBehavior));
        }

        private void App_OnExit(object sender, ExitEventArgs e)
        {
        }
    }
}
