/*
 * Navigation keys for the application's views, each value matching its constant's name, with some
 * carrying a note on the screen they open.
 */
namespace ElneRa.Core
{
    public static class NavigationNames
    {
        public const string SettingsView = "SettingsView";
        public const string HomeView = "HomeView";
        public const string MeasuringView = "MeasuringView";   // Start measuring view (location select)
        public const string StartMeasuringView = "StartMeasuringView"; // Project details view
        public const string ProjectsView = "ProjectsView";
        public const string SyncView = "SyncView";
        public const string ProjectView = "ProjectView";   // Groups
        public const string BoltsView = "BoltsView";       
        public const string ScanTagView = "ScanTagView";
        public const string BoltDetailsView = "BoltDetailsView";   // Bolt properties
        public const string CaptureView = "CaptureView";           // Capture screen
        public const string ErrorView = "ErrorView";
        /// <summary>
        /// ImportSm2 lacks the View suffix the others carry, and its value matches that name
        /// exactly.
        /// </summary>
        public const string ImportSm2 = "ImportSm2";
        /// <summary>
        /// Being const, these values are compiled into the callers that use them, so renaming one
        /// needs those callers rebuilt.
        /// </summary>
        public const string PreMeasureView = "PreMeasureView";

        // Static views (temporary)
        public const string DocumentationView = "DocumentationView";
    }
}
