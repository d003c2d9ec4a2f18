using System;
using System.Net.Sockets;
using CommonServiceLocator;
using ElneRa.Core.Services;

namespace ElneRa.Core
{
    /// <summary>
    /// Tells whether the cloud back end the settings point at can be reached: a TCP connection to
    /// its host and port must open within the given time.
    /// </summary>
    public static class ConnectivityService
    {
        public static bool DoWeHaveInternetConnection(int timeoutInMilliseconds)
        {
            try
            {
                var endpoint = new Uri(ServiceLocator.Current.GetInstance<ISettingsService>().ApiEndpoint);
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(endpoint.Host, endpoint.Port).Wait(timeoutInMilliseconds) && client.Connected;
                }
            }
            catch (Exception e)
            {
                Logger.LogInfo("No connection to the back end: " + e.Message);
                return false;
            }
        }
    }
}
