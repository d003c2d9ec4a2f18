/*
 * String keys naming the application's dialogs, each value spelled exactly like its constant's
 * name.
 */
namespace ElneRa.Core
{
    public static class DialogNames
    {
        public const string ExitProject = "ExitProject";
        public const string DeleteProjectDialog = "DeleteProjectDialog";
        public const string CaptureAndCommentDialog = "CaptureAndCommentDialog";
        public const string CaptureIsZeroDialog = "CaptureIsZeroDialog";
        public const string PauseProjectDialog = "PauseProjectDialog";
        public const string SaveProjectDialog = "SaveProjectDialog";
        public const string ErrorDialog = "ErrorDialog";
        public const string InfoDialog = "InfoDialog";
        public const string ImportSm2Dialog = "ImportSm2Dialog";
        public const string DeleteBoltDialog = "DeleteBoltDialog";
        public const string DeleteGroupDialog = "DeleteGroupDialog";
        /// <summary>
        /// Being const, these strings are copied into calling assemblies at compile time, so a
        /// changed value reaches them only after a rebuild.
        /// </summary>
        public const string PostMeasurementDialog = "PostMeasurementDialog";
    }
}
