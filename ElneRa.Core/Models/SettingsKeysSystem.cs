/*
 * Holds the string constant used as the settings key for the API endpoint.
 */
namespace ElneRa.Core.Models
{


    public static class SettingsKeysSystem
    {
        public const string ApiEndpoint = "apiEndpoint";
    }
}
