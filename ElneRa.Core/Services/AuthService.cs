using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using ElneRa.Core.Events;
using ElneRa.Core.Models;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;

namespace ElneRa.Core.Services
{
    /// <summary>
    /// Signs users in through the back end's sign-in page: the page ends by sending the browser to
    /// the callback address with an identity token (a JWT naming the user) and an access token.
    /// The accounts that may work offline are refreshed at each sign-in and kept in a file beside
    /// the program.
    /// </summary>
    public class AuthService : IAuthService
    {
        private const string OfflineAccountsFileName = "offline_accounts.json";

        private readonly IApiService _apiService;
        private readonly ISettingsService _settingsService;
        private readonly IEventAggregator _eventAggregator;

        public AuthService(IApiService apiService, ISettingsService settingsService, IEventAggregator eventAggregator)
        {
            _apiService = apiService;
            _settingsService = settingsService;
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Null while nobody is signed in online.
        /// </summary>
        public Identity Identity { get; private set; }

        /// <summary>
        /// The accounts stored at the last sign-in; empty when there are none or the file can't be
        /// read.
        /// </summary>
        public List<OfflineAccount> OfflineAccounts
        {
            get
            {
                try
                {
                    if (File.Exists(OfflineAccountsPath))
                    {
                        return JsonConvert.DeserializeObject<List<OfflineAccount>>(File.ReadAllText(OfflineAccountsPath)) ?? new List<OfflineAccount>();
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("Could not read the offline accounts", e);
                }

                return new List<OfflineAccount>();
            }
        }

        private string Endpoint => _settingsService.ApiEndpoint.TrimEnd('/');

        private string CallbackAddress => Endpoint + "/signin/callback";

        private static string OfflineAccountsPath => Path.Combine(Utilities.GetExecutionDirectory, OfflineAccountsFileName);

        /// <summary>
        /// Shows the sign-in page and completes once the page redirects to the callback address,
        /// which is caught and not loaded. A page that fails to load ends the sign-in with an
        /// error.
        /// </summary>
        public async Task<Identity> Login(WebView2 webView)
        {
            var redirect = new TaskCompletionSource<Uri>();
            EventHandler<CoreWebView2NavigationStartingEventArgs> starting = (sender, args) =>
            {
                if (args.Uri.StartsWith(CallbackAddress, StringComparison.OrdinalIgnoreCase))
                {
                    args.Cancel = true;
                    redirect.TrySetResult(new Uri(args.Uri));
                }
            };
            EventHandler<CoreWebView2NavigationCompletedEventArgs> completed = (sender, args) =>
            {
                if (!args.IsSuccess)
                {
                    redirect.TrySetException(new HttpRequestException($"The sign-in page could not be loaded: {args.WebErrorStatus}"));
                }
            };

            await webView.EnsureCoreWebView2Async();
            webView.NavigationStarting += starting;
            webView.NavigationCompleted += completed;
            try
            {
                webView.Source = new Uri($"{Endpoint}/signin?redirect_uri={Uri.EscapeDataString(CallbackAddress)}");
                return await CompleteSignIn(await redirect.Task);
            }
            finally
            {
                webView.NavigationStarting -= starting;
                webView.NavigationCompleted -= completed;
            }
        }

        /// <summary>
        /// Ends the back end's session in the browser and forgets the signed-in user.
        /// </summary>
        public Task Logout(WebView2 view2)
        {
            view2.Source = new Uri($"{Endpoint}/signout");
            Identity = null;
            _eventAggregator.GetEvent<LogoutEvent>().Publish();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the identity from the callback address the sign-in page redirected to. A
        /// callback without tokens (the user cancelled, or the back end refused) gives an identity
        /// that is not authenticated.
        /// </summary>
        public async Task<Identity> CompleteSignIn(Uri callback)
        {
            var query = HttpUtility.ParseQueryString(callback.Query);
            var identityToken = query["id_token"];
            var accessToken = query["access_token"];
            if (string.IsNullOrEmpty(identityToken) || string.IsNullOrEmpty(accessToken))
            {
                Logger.LogInfo($"Sign-in ended without tokens: {query["error"]}");
                return new Identity(false);
            }

            var claims = ReadClaims(identityToken);
            var identity = new Identity(true)
            {
                IdentityToken = identityToken,
                AccessToken = accessToken,
                UserId = claims.Single(c => c.Type == "sub").Value,
                User = new ClaimsPrincipal(new ClaimsIdentity(claims, "ElneRa cloud", "name", "role"))
            };

            Identity = identity;
            // Published before the refresh below: the api client takes its token from this event.
            _eventAggregator.GetEvent<UserAuthenticatedEvent>().Publish(identity);
            await RefreshOfflineAccounts(identity.UserId);
            return identity;
        }

        private async Task RefreshOfflineAccounts(string userId)
        {
            try
            {
                var accounts = await _apiService.GetOfflineAccounts(userId);
                File.WriteAllText(OfflineAccountsPath, JsonConvert.SerializeObject(accounts));
            }
            catch (Exception e) when (!(e is Cloud.ApiException { StatusCode: 403 }))
            {
                // The accounts kept from an earlier sign-in stay; signing in still succeeds. A 403
                // (the back end refuses this user) ends the sign-in.
                Logger.Log("Could not refresh the offline accounts", e);
            }
        }

        /// <summary>
        /// The claims in the JWT's payload; an array claim (e.g. roles) gives one claim per item.
        /// </summary>
        private static List<Claim> ReadClaims(string jwt)
        {
            var parts = jwt.Split('.');
            if (parts.Length < 2)
            {
                throw new FormatException("The identity token is not a JWT");
            }

            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            var json = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));

            return json.Properties()
                .SelectMany(p => p.Value is JArray items
                    ? items.Select(item => new Claim(p.Name, item.ToString()))
                    : new[] { new Claim(p.Name, p.Value.ToString()) })
                .ToList();
        }
    }
}
