/*
 * Holds a single string constant, Xxx, for use as a key.
 */
namespace ElneRa.Core.Models
{
    public static class SettingsKeysManageSensors
    {
        public const string Xxx = "xXx";
    }
}
