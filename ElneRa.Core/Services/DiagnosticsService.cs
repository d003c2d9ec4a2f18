using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using CommonServiceLocator;

namespace ElneRa.Core.Services
{
    /// <summary>
    /// Sends the data and settings files kept beside the program to the back end as one zip, so
    /// support can look into a problem; the back end answers with a receipt text.
    /// </summary>
    public class DiagnosticsService
    {
        // The data files beside the program are all zips; these are its plain settings files.
        private static readonly string[] SettingsFiles = { "bc_settings.json", "Recycle.json", "ActiveSensor.json" };
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// Returns the back end's answer, or a message saying why nothing was sent. Blocks until
        /// the upload ends.
        /// </summary>
        public string SendDiagnostics(string version)
        {
            var zipFile = Path.Combine(Path.GetTempPath(), $"ElneRa-diagnostics-{Guid.NewGuid():N}.zip");
            try
            {
                var directory = new DirectoryInfo(Utilities.GetExecutionDirectory);
                var files = directory.GetFiles("*.zip")
                    .Concat(SettingsFiles.Select(name => new FileInfo(Path.Combine(directory.FullName, name))).Where(f => f.Exists))
                    .ToList();
                if (!files.Any())
                {
                    return "There are no data or settings files to send";
                }

                ZipConsumer.ZipFiles(files, zipFile);

                var settingsService = ServiceLocator.Current.GetInstance<ISettingsService>();
                var endpoint = new Uri(new Uri(settingsService.ApiEndpoint.TrimEnd('/') + "/"), "api/diagnostics");
                using (var zip = File.OpenRead(zipFile))
                using (var content = new MultipartFormDataContent())
                {
                    content.Add(new StringContent(version ?? string.Empty), "version");
                    content.Add(new StringContent(settingsService.DeviceId), "deviceId");
                    content.Add(new StreamContent(zip), "file", "diagnostics.zip");

                    using (var response = HttpClient.PostAsync(endpoint, content).GetAwaiter().GetResult())
                    {
                        var answer = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        if (response.IsSuccessStatusCode)
                        {
                            return answer;
                        }

                        Logger.Log($"Diagnostics refused with {(int)response.StatusCode}: {answer}");
                        return $"The server refused the diagnostics ({(int)response.StatusCode} {response.ReasonPhrase}) {answer}".TrimEnd();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("Could not send diagnostics", e);
                return "Could not send diagnostics: " + e.Message;
            }
            finally
            {
                File.Delete(zipFile);
            }
        }
    }
}
